using UnityEngine;
using UnityEngine.UI;

namespace TELSALIA
{
    /// <summary>
    /// One row of the leaderboard: rank, picture, name and score.
    /// </summary>
    public class ListItemLeaderboard : MonoBehaviour
    {
        public string fId;
        public string picUrl;
        [HideInInspector]
        public int picRetries;
        public Image imgPic;
        public Text txtName, txtScore, txtRank;

        public void AssignValues(string id, string name, string score, string rank)
        {
            fId = id;
            txtName.text = name;
            txtScore.text = score;
            txtRank.text = rank;
        }
    }
}
