/*
 * Static helpers build store and inventory requests and interpret their replies. IsPurchased and
 * GetGameItems return, in the editor, a WWW that reads a local JSON file under the project's data
 * folder instead of calling the server; elsewhere they fill a SecureWWW and send it. The caller
 * waits on the returned WWW, then passes its text to ParsePurchased or the WWW itself to
 * ParseFullVersionUpdated. IsFullVersionUpdated has no editor branch and posts a plain WWWForm.
 */
using System;
using UnityEngine;
namespace MelbeTix {
    public class StoreManager {
        /// <summary>
        /// The constructor is private and every member is static, so the class is never
        /// instantiated.
        /// </summary>
        private StoreManager() {
        }
        public static WWW IsPurchased(int itemId) {
            if (Application.isEditor) {
                string path = "/JsonTestFile/isPurchased.json";
                string url;
                url = "file://" + Application.dataPath + path;
                WWW jwww = new WWW(url);
                return jwww;
            }
            // The user id, game id and secret are read here, so SolraLio.Setting, SolraLio.User and
            // GameConfig.GameSetting must already be loaded.
            SecureWWW secureWww = new SecureWWW(SolraLio.Setting.BasePath, "inventory/isPurchased.do");
            secureWww.AddField("userId", SolraLio.User.Id);
            secureWww.AddField("gameId", GameConfig.GameSetting.GameId);
            secureWww.AddField("secret", GameConfig.GameSetting.Secret);
            secureWww.AddField("itemId", itemId);
            WWW www = secureWww.Send();
            return www;
        }
        public static WWW IsFullVersionUpdated(float versionNumber) {
            WWWForm form = new WWWForm();
            form.AddField("fullVersionItemId", GameConfig.GameSetting.FullVersionItemId);
            form.AddField("versionNumber", versionNumber.ToString());
            WWW www = new WWW(SolraLio.Setting.BasePath + "inventory/isFullVersionUpdated.do", form);
            return www;
        }
        public static WWW GetGameItems() {
            if (Application.isEditor) {
                string path = "/JsonTestFile/museItems.json";
                string url;
                url = "file://" + Application.dataPath + path;
                WWW jwww = new WWW(url);
                return jwww;
            }
            SecureWWW secureWww = new SecureWWW(SolraLio.Setting.BasePath, "inventory/getGameItems.do");
            secureWww.AddField("gameId", GameConfig.GameSetting.GameId);
            secureWww.AddField("secret", GameConfig.GameSetting.Secret);
            // Accumulate is called once per category name under the same key, so an empty
            // CategoryNames list adds no categoryNames field at all.
            foreach (var name in GameConfig.GameSetting.CategoryNames) {
                secureWww.Accumulate("categoryNames", name);
            }
            WWW www = secureWww.Send();
            return www;
        }
        /// <summary>
        /// Returns true only when parsing succeeds and Result's text converts to true; "False" or a
        /// failed parse give false, and text that is not a boolean makes Convert.ToBoolean throw.
        /// </summary>
        public static bool ParsePurchased(string data) {
            JSON json = JSON.Parse(data);
            if (json != null) {
                if (json.Success) {
                    bool b = Convert.ToBoolean(json.Result.ToString());
                    if (b) {
                        return b;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Only the absence of a request error and a successful parse are checked; Result is never
        /// read, so any successful reply counts as updated.
        /// </summary>
        public static bool ParseFullVersionUpdated(WWW www) {
            if (www != null) {
                if (www.error == null) {
                    JSON json = JSON.Parse(www.data);
                    if (json != null && json.Success) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
