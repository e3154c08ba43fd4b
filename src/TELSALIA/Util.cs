using System.Collections.Generic;
using Facebook.MiniJSON;

namespace TELSALIA
{
    /// <summary>
    /// The player's score and the Graph helpers of the social panel.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The score of the last finished run; the panel shows and posts it.
        /// </summary>
        public static int userScore;

        /// <summary>
        /// The Graph path that answers a user's picture as {data{url}}.
        /// </summary>
        public static string GetPictureURL(string id)
        {
            return "/" + id + "/picture?redirect=false";
        }

        public static string DeserializePictureURLString(string text)
        {
            return DeserializePictureURLObject(Json.Deserialize(text) as Dictionary<string, object>);
        }

        public static string DeserializePictureURLObject(Dictionary<string, object> picture)
        {
            Dictionary<string, object> data = picture["data"] as Dictionary<string, object>;
            return data["url"] as string;
        }
    }
}
