/*
 * Gathers request fields in a JSON object, then posts the whole object to basePath+action as one
 * AES-encrypted, URL-escaped form field "s". Fields are set with AddField or collected into arrays
 * with Accumulate, then sent with a single Send; unlike SecureWWW, no session id is ever added.
 */
using System;

using Jayrock.Json;

using UnityEngine;

namespace MelbeTix
{
    public class AESWWW
    {
        private string url;
        private JsonObject param;

        /// <summary>
        /// The two parts are joined with no separator, so basePath must already end with one.
        /// </summary>
        public AESWWW(string basePath, string action)
        {
            this.url = basePath + action;
            this.param = new JsonObject();
        }

        public void SetUrl(string basePath, string action)
        {
            this.url = basePath + action;
        }

        public void AddField(string key, string value)
        {
            this.param.Put(key, value);
        }

        public void AddField(string key, int value)
        {
            this.param.Put(key, value);
        }

        public void AddField(string key, float value)
        {
            this.param.Put(key, value);
        }

        /// <summary>
        /// The first time a key is seen, an empty JsonArray is stored under it, so the value
        /// appended next lands in an array even if only one value is ever added.
        /// </summary>
        public void Accumulate(string key, string value)
        {
            if (!this.param.Contains(key))
            {
                this.param.Put(key, new JsonArray());
            }
            this.param.Accumulate(key, value);
        }

        public void Accumulate(string key, int value)
        {
            if (!this.param.Contains(key))
            {
                this.param.Put(key, new JsonArray());
            }
            this.param.Accumulate(key, value);
        }

        public void Accumulate(string key, float value)
        {
            if (!this.param.Contains(key))
            {
                this.param.Put(key, new JsonArray());
            }
            this.param.Accumulate(key, value);
        }

        /// <summary>
        /// Returns null and starts no request when no field was added. Otherwise the WWW is already
        /// running when returned. The Base64 text is escaped because it can contain '+', '/' and
        /// '='.
        /// </summary>
        public WWW Send()
        {
            WWW www = null;
            if (this.param.Count > 0)
            {
                string _jsonString = AES.Encrypt(this.param.ToString());
                WWWForm form = new WWWForm();
                form.AddField("s", WWW.EscapeURL(_jsonString));

                www = new WWW(this.url, form);
            }
            return www;
        }
    }
}
