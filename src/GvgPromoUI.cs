/*
 * Shows a promo panel with a description, three rows of item icons and one of three headers:
 * ranking, waiting with a countdown, or final wave. Init fills the text and icons and hides the
 * ranking and wave headers. Each Set method then turns on its own header and turns off the other
 * two, so after any Set call at most one header is visible.
 */
using System.Collections.Generic;
using UnityEngine;

public class GvgPromoUI : MonoBehaviour
{
    /// <summary>
    /// Pairs a header's root object with its label, so the two are assigned in the inspector and
    /// toggled together.
    /// </summary>
    [System.Serializable]
    private class TextHeader
    {
        [SerializeField]
        private GameObject self;

        [SerializeField]
        private pellaNo.UI.gtUIText text;

        public void Enable(bool enable = true)
        {
            self.SetActive(enable);
        }

        public void SetText(string text)
        {
            this.text.text = text;
        }
    }

    [System.Serializable]
    private class TimerHeader : TextHeader
    {
        [SerializeField]
        private pellaNo.UI.gtUIText timerText;

        public void SetTimerText(string text)
        {
            timerText.text = text;
        }
    }

    [SerializeField]
    private pellaNo.UI.gtUIText description;

    [SerializeField]
    private TextHeader rankingHeader;

    [SerializeField]
    private TimerHeader waveHeader;

    [SerializeField]
    private TextHeader finalWaveHeader;
    
    [SerializeField]
    private CustItemIcon[] firstIcons;
    
    [SerializeField]
    private CustItemIcon[] secondIcons;
    
    [SerializeField]
    private CustItemIcon[] thirdIcons;

    public void Init(string description, List<string> firstItems, List<string> secondItems, List<string> thirdItems, Player.SexType sex)
    {
        this.description.text = description;

        SetupItemIcons(firstIcons, firstItems, sex);
        SetupItemIcons(secondIcons, secondItems, sex);
        SetupItemIcons(thirdIcons, thirdItems, sex);

        rankingHeader.Enable(false);
        waveHeader.Enable(false);
    }

    public void SetRankingText(string text)
    {
        waveHeader.Enable(false);
        finalWaveHeader.Enable(false);
        rankingHeader.Enable(true);
        rankingHeader.SetText(text);
    }

    public void SetWaitingText(string waitingText, uint waitTime)
    {
        rankingHeader.Enable(false);
        finalWaveHeader.Enable(false);
        // A waitTime of uint.MaxValue hides the wave header instead of showing a clock.
        if (waitTime == uint.MaxValue)
        {
            waveHeader.Enable(false);
        }
        else
        {
            waveHeader.Enable(true);
            waveHeader.SetText(waitingText);
            waveHeader.SetTimerText(gtHelpers.SecondsAsClockString(waitTime));
        }
    }

    public void SetFinalWaveText(string text)
    {
        rankingHeader.Enable(false);
        waveHeader.Enable(false);
        finalWaveHeader.Enable(true);
        finalWaveHeader.SetText(text);
    }

    /// <summary>
    /// Fills icons in order from the name list. With three icons and two names, only the first two
    /// are set. Names beyond the icon count are ignored, and icons whose name is null or empty are
    /// left as they were.
    /// </summary>
    private void SetupItemIcons(CustItemIcon[] itemIcons, List<string> itemNames, Player.SexType sex)
    {
        if (itemIcons != null && itemNames != null)
        {
            for (int i = 0; i < itemIcons.Length; i++)
            {
                if ((itemNames.Count > i) && !string.IsNullOrEmpty(itemNames[i]))
                {
                    itemIcons[i].SetUpStoreIcon(itemNames[i], sex);
                }
            }
        }
    }

}
