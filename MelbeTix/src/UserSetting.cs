/*
 * Keeps the player's language in a static field and syncs it with the server. SaveLanguage and
 * LoadLanguage need SolraLio.Setting and SolraLio.User and return null without them; their Parse
 * partners read the reply, and only a defined enum value replaces the stored language. Any failure
 * returns default(CommonLanguage), which is 0 and has no name because English starts at 1.
 */
using System;
using UnityEngine;

namespace MelbeTix {
    public class UserSetting {
        private static CommonLanguage language;
        public static CommonLanguage Language {
            get {
                // The field starts at 0, which is undefined, so the getter yields 0 until a valid
                // language is set or parsed; an undefined value such as 42 also reads back as 0.
                if (Enum.IsDefined(typeof(CommonLanguage), UserSetting.language)) {
                    return UserSetting.language;
                }
                return default(CommonLanguage);
            }
            // Stores any value unchecked; the getter does the filtering.
            set { UserSetting.language = value; }
        }

        #region SaveLanguage
        public static WWW SaveLanguage(CommonLanguage language) {
            // When either object is null the request is skipped and null is returned, which
            // ParseSaveLanguage then maps to 0.
            if (SolraLio.Setting != null && SolraLio.User != null) {
                SecureWWW secureWww = new SecureWWW(SolraLio.Setting.BasePath, "user/setLanguage.do");
                secureWww.AddField("userId", SolraLio.User.Id);
                // Sent as the enum's number, for example Korean as 9.
                secureWww.AddField("language", (int)language);
                return secureWww.Send();
            } else {
                Debug.Log("SolraLio.Setting and SolraLio.User are null.  Action aborted.");
                return null;
            }
        }

        public static CommonLanguage ParseSaveLanguage(WWW www) {
            if (www != null) {
                if (www.error == null) {
                    JSON json = JSON.Parse(www.data);
                    if (json != null) {
                        if (json.Success) {
                            // The reply text becomes a byte, so "3" gives German; non-numeric text
                            // or a value above 255 makes Convert.ToByte throw.
                            CommonLanguage serverLanguage = (CommonLanguage)Convert.ToByte(json.Result.ToString());
                            // "0" or "11" fit in a byte but name no language, so they are rejected
                            // and the stored language stays as it was.
                            if (Enum.IsDefined(typeof(CommonLanguage), serverLanguage)) {
                                UserSetting.language = serverLanguage;
                                return serverLanguage;
                            }
                        }
                    }
                }
            }
            return default(CommonLanguage);
        }
        #endregion

        #region LoadLanguage
        public static WWW LoadLanguage() {
            if (SolraLio.Setting != null && SolraLio.User != null) {
                SecureWWW secureWww = new SecureWWW(SolraLio.Setting.BasePath, "user/getLanguage.do");
                secureWww.AddField("userId", SolraLio.User.Id);
                return secureWww.Send();
            } else {
                Debug.Log("SolraLio.Setting or SolraLio.User are null.  Action aborted");
                return null;
            }
        }

        /// <summary>
        /// Mirrors ParseSaveLanguage: a defined value is stored and returned, anything else returns
        /// 0 and leaves the field untouched.
        /// </summary>
        public static CommonLanguage ParseLoadLanguage(WWW www) {
            if (www != null) {
                if (www.error == null) {
                    JSON json = JSON.Parse(www.data);
                    if (json != null) {
                        if (json.Success) {
                            CommonLanguage serverLanguage = (CommonLanguage)Convert.ToByte(json.Result.ToString());
                            if (Enum.IsDefined(typeof(CommonLanguage), serverLanguage)) {
                                UserSetting.language = serverLanguage;
                                return serverLanguage;
                            }
                        }
                    }
                }
            }
            return default(CommonLanguage);
        }
        #endregion

        /// <summary>
        /// Byte-backed with values 1 to 10, matching the numbers exchanged with the server.
        /// </summary>
        public enum CommonLanguage : byte { English = 1, French, German, Spanish, Italian, Portuguese, Chinese, Japanese, Korean, Russian }
    }
}
