using UnityEngine;
using UnityEngine.UI;

namespace TELSALIA
{
    /// <summary>
    /// One invitable friend: a toggle that selects them, their picture and their name.
    /// </summary>
    public class ListItemInvite : MonoBehaviour
    {
        public string fId;
        public string picUrl;
        [HideInInspector]
        public int picRetries;
        public Toggle tglBtn;
        public Image imgPic;
        public Text txtName;
        public FBLnIManager manager;

        private void Awake()
        {
            // Any change of this item's toggle makes the select-all button recompute its state.
            tglBtn.onValueChanged.AddListener(delegate
            {
                manager.ChangeToggleState(FBLnIManager.ToggleState.Partial);
            });
        }

        public void AssignValues(string id, string url, string name)
        {
            fId = id;
            picUrl = url;
            txtName.text = name;
        }
    }
}
