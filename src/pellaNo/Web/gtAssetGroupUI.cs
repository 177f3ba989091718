using UnityEngine;
using pellaNo.UI;

using UnityEngine.UI;


namespace pellaNo.Web {

/// <summary>
/// A MonoBehaviour to pass off gtAssetGroupManager info to and have the 
/// pellaNo.UI.gtUIButton's UICallback event produce what we want
/// </summary>
public class gtAssetGroupUI : MonoBehaviour
{
    
    [SerializeField]
    gtUIText nameText;
    [SerializeField]
    gtUIText buttonText;

    gtAssetGroupPanel.OnGroupClicked onClick;
    string groupName = string.Empty;

    public void Init(gtAssetGroupPanel.OnGroupClicked onClick, string groupName, bool isJoined) {
        // isJoined only picks the button label.
        this.groupName = groupName;
        nameText.text = groupName;
        if( isJoined) {
            buttonText.text = "Leave";
        } else {
            buttonText.text = "Join";
        }

        // The panel passes LeaveGroup for joined groups and JoinGroup for the rest.
        this.onClick = onClick;
    }


    /// <summary>
    /// A helper Callback function to handle the events emitted by the gtUIButton subclass. 
    /// </summary>
    public void OnClick() {
        // Before Init runs, clicking does nothing.
        if( onClick != null) {
            onClick(groupName);
        }
    }
}

}
