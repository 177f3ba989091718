/*
 * Shows frames per second on a text element, averaged over windows of 1/updateRate seconds; the
 * first instance persists across scene loads and later copies destroy themselves.
 */
using UnityEngine;
using pellaNo.UI;

public class gtFPSHUD : MonoBehaviour
{
	[SerializeField]
	private gtUIText		text;
	[SerializeField]
	private gtUIText		webBuildText;
	
	private static gtFPSHUD instance;
	
	[SerializeField]
	private float 			updateRate = 4f;
	private float			frameCount;
	private float			deltaTime; 
	private float 			fps;
	
	public gtFPSHUD()
	{
		
	}
	
	void Awake() 
	{
		if (instance == null)
		{
            instance = this;
            DontDestroyOnLoad(this.gameObject);  
        }
        else
		{
            Destroy(gameObject);
        }
    }
	
	void Update()
	{
		frameCount++;
		deltaTime += Time.deltaTime;
		
		// With updateRate 4 the window is 0.25 s; 15 frames counted over 0.26 s gives 57.7, which
		// the int cast below shows as 57.
		if(deltaTime >= 1.0f / updateRate)
		{
			fps = frameCount / deltaTime;
			frameCount = 0.0f;
			deltaTime = 0.0f;
		}
		
		int _fps = (int)fps;
		text.text = _fps.ToString();
	}
}
