/*
 * Keeps a list of clones of one prefab and hands out inactive ones for reuse. A caller marks an
 * object as in use by activating it and releases it by deactivating it. Objects are created
 * eagerly in the constructor or on demand in GetPooledObject, can be kept across scene loads, and
 * count as in use when active in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

public class gtObjectPooler
{
	//--------------------------------------------------------------------------
	// Initialization
	//--------------------------------------------------------------------------

	#region Initialization

	public gtObjectPooler(int capacity, GameObject poolObject, bool canGrow = true, bool lazy = true, bool keep = false)
	{
		this.poolObject = poolObject;
		this.canGrow = canGrow;

		keepBetweenScenes = keep;

		pooledObjects = new List<GameObject>(capacity);

		if (!lazy)
		{
			// Runs capacity + 1 times, so capacity 4 creates five objects and the list grows past
			// its starting capacity.
			for (int i = 0; i < capacity + 1; i++)
			{
				CreateNewPooledObject();
			}
		}
	}

	#endregion


	//--------------------------------------------------------------------------
	// Public
	//--------------------------------------------------------------------------

	#region Public

	public int Capacity
	{
		get { return pooledObjects.Capacity; }
	}

	public List<GameObject> PooledObjects
	{
		get { return pooledObjects; }
	}

	public GameObject GetPooledObject()
	{
		if (pooledObjects == null)
		{
			return null;
		}

		for (int i = 0; i < pooledObjects.Count; i++)
		{
			// Only an inactive object counts as free; the caller must activate it, or the next
			// call returns the same object again.
			if (pooledObjects[i] != null && pooledObjects[i].activeSelf == false)
			{
				return pooledObjects[i];
			}
		}

        // Capacity is the list's, which grows as items are added, so with canGrow false a new
        // List(4) holding five objects has room up to eight before this returns null.
        if (pooledObjects.Count < pooledObjects.Capacity || canGrow)
        {
		    return CreateNewPooledObject();
        }

        return null;
    }

	public int ObjectsInUse()
	{
		int objCount = 0;
		for (int i = 0; i < pooledObjects.Count; i++)
		{
			// NOTE: the activeInHierarchy by default catches a gameobject being deactivated by its own component
			// versus just being disabled itself like in activeself
			if (pooledObjects[i] != null && pooledObjects[i].activeInHierarchy)
			{
				objCount++;
			}
		}
		return objCount;
	}

	public List<GameObject> GetObjectsInUse()
	{
		List<GameObject> objs = new List<GameObject>();
		for (int i = 0; i < pooledObjects.Count; i++)
		{
			if (pooledObjects[i] != null && pooledObjects[i].activeInHierarchy)
			{
				objs.Add(pooledObjects[i]);
			}
		}
		return objs;
	}
	#endregion


	//--------------------------------------------------------------------------
	// Private
	//--------------------------------------------------------------------------

	#region Private

	GameObject CreateNewPooledObject()
	{
		GameObject newObject = (GameObject)Object.Instantiate(poolObject);

		if (keepBetweenScenes)
		{
			Object.DontDestroyOnLoad(newObject);
		}

		// New objects start inactive, so one created here is also found as free until the caller
		// activates it.
		newObject.SetActive(false);
		pooledObjects.Add(newObject);
		return newObject;
    }

    List<GameObject>	pooledObjects;
	GameObject			poolObject;
	bool				canGrow = true;
	bool				keepBetweenScenes = false;

	#endregion
}
