/*
 * Runs a loading screen. It shows random tips read from a CSV file and swaps listed images to
 * their 2x sprites when gtScreen.Use2xAssets is true. It also animates a progress bar while the
 * game manager reports an asset download. Awake loads the tips and shows one at once. Update first
 * calls the base update, then changes the tip every tipInterval seconds. On the first frame a
 * download is reported, Update starts the fill coroutine, and it sets the bar full once the flag
 * clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.UI;
using pellaNo.Utilities;
using UnityEngine;

public class LoadScene : pellaNo.Objects.gtLoadScene
{
	/// <summary>
	/// Seconds between tip changes. Update compares this against timeSinceTip, which accumulates
	/// Time.deltaTime each frame.
	/// </summary>
	[SerializeField] private float tipInterval = 1f;

	[SerializeField]
	private gtUIText hintText;
	[SerializeField]
	private TextAsset tipsIOSFile;
	[SerializeField]
	private TextAsset tipsAndroidFile;

	[SerializeField]
	private gtImage progressBar;

	[SerializeField] private List<ImageSpritePair> imageSpritePairs = new List<ImageSpritePair>();

	private List<string> tips = new List<string>();

	private int tipIndex;
	private float timeSinceTip;
	private bool startProgressBar;

	[Serializable]
	private struct ImageSpritePair
	{
		public gtImage image;
		public Sprite twoXRef;
	}

	void Awake()
	{
		LoadTips();
		if(tips.Count > 0)
		{
			// Shows a random tip immediately, so the first tip does not wait a full interval.
			tipIndex = UnityEngine.Random.Range(0, tips.Count);
			if(hintText != null)
				hintText.text = tips[tipIndex];
		}

		if (gtScreen.Use2xAssets())
		{
			for (int i = 0; i < imageSpritePairs.Count; i++)
			{
				if (imageSpritePairs[i].image != null)
				{
					//Set sprites to 2x assets as required
					if (imageSpritePairs[i].twoXRef != null)
					{
						imageSpritePairs[i].image.sprite = imageSpritePairs[i].twoXRef;
					}
				}
			}
		}
	}

	public override void Update ()
	{
		base.Update();
		if (tips.Count > 0 && timeSinceTip >= tipInterval)
		{
			int newTip = UnityEngine.Random.Range(0, tips.Count);
			// Stepping forward by one avoids showing the same tip twice in a row: with 3 tips,
			// current index 2 and roll 2, the new index wraps to 0. A single tip is simply shown
			// again.
			if (tips.Count > 1 && newTip == tipIndex)
			{
				newTip = newTip < tips.Count - 1 ? newTip + 1 : 0;
			}
			tipIndex = newTip;
			hintText.text = tips[tipIndex];
			timeSinceTip = 0f;
		}
		timeSinceTip += Time.deltaTime;

		if (GameManager.Instance.AssetDownloading)
		{
			// startProgressBar keeps the coroutine from starting again on every frame of the same
			// download.
			if(!startProgressBar)
			{
				startProgressBar = true;
				StartCoroutine(FakeProgressBar());
			}
		}
		else if (startProgressBar)
		{ 
			startProgressBar = false;
			StopCoroutine(FakeProgressBar());
			progressBar.fillAmount = 1f;
		}	
	}

	/// <summary>
	/// Fills to half at 0.5/30 per second, about 30 seconds. It then fills at half that rate up to
	/// 0.98, which takes 0.48/(0.5/60) = 57.6 more seconds. The final loop keeps the coroutine
	/// alive without changing the bar.
	/// </summary>
	private IEnumerator FakeProgressBar()
	{
		progressBar.fillAmount = 0f;
		while (progressBar.fillAmount < .5f)
		{
			progressBar.fillAmount += Time.deltaTime * (.5f/30f);
			yield return new WaitForEndOfFrame();
		}
		while (progressBar.fillAmount < .98f)
		{
			progressBar.fillAmount += Time.deltaTime * (.5f/(60f));
			yield return new WaitForEndOfFrame();
		}

		while (true)
		{	
			yield return new WaitForEndOfFrame();
		}
	}

	private void LoadTips()
	{
		// Only the Android tips reference is read here.
		TextAsset tipsFile = tipsAndroidFile;

		//Get the Bundle for the csv
		TextAsset tBundle = tipsFile != null ? gtAssetBundleManager.LoadFile<TextAsset>(tipsFile.name) : null;
		if(tBundle != null)
		{
			tipsFile = tBundle;
		}

		if(tipsFile == null)
		{
			gtLogger.LogError("LoadScene", "LoadScene is missing a tips csv reference in the inspector.");
			return;
		}

		List<List<string>> tipsFileData = gtCSV.GetCSVDataFromTextAsset(tipsFile);
		if(tipsFileData != null)
		{
			// Row 0 is skipped as a header; each later row contributes its first column, and rows
			// with an empty first cell are dropped.
			for(int i=1; i < tipsFileData.Count; i++)
			{
				List<string> tip = tipsFileData[i];
				if(!string.IsNullOrEmpty(tip[0]))
				{
					tips.Add(tip[0]);
				}
			}
		}
	}
}
