/*
 * A SimplePopup whose message counts down. Setup records the start time, and Update rewrites the
 * message each frame by putting the remaining time into formatText's {0}.
 */
using pellaNo;

public class SimpleTimerPopup : SimplePopup
{

    private string formatText;

    private uint timeLeft;
    private uint timeStart;

    public void Update()
    {
        uint elapsed = gtTime.SecondsSince1970(false) - timeStart;
        // Clamps at 0 so the unsigned subtraction cannot wrap. With timeLeft 90 and elapsed 30 the
        // popup shows 60 seconds; with elapsed 95 it shows 0.
        uint curTimeLeft = elapsed < timeLeft ? timeLeft - elapsed : 0;

        string timeLeftString = gtHelpers.SecondsAsClockString(curTimeLeft);

        SetMessage(string.Format(formatText, timeLeftString));
    }

    public void Setup(string title, string buttonText, string formatText, uint timeLeft, SimplePopup.PopupDelegate onClickCallback)
    {
        this.formatText = formatText;
        this.timeLeft = timeLeft;
        this.timeStart = gtTime.SecondsSince1970(false);

        SetTitle(title);
        SetButtonText(buttonText);
        SetButtonCallback(onClickCallback);

        Update();
    }
}
