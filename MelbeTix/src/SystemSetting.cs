/*
 * Holds the server base path, event server address and ports, and social network name taken from a
 * server JSON reply. Parse turns a successful reply's Result object back into JSON text and has
 * Jayrock import it into a new instance. Setters are private, so other code can only read the
 * values.
 */
using System;
using UnityEngine;
using Jayrock.Json.Conversion;
namespace MelbeTix {
    public class SystemSetting {
        private string basePath = string.Empty;
        public string BasePath {
            get { return basePath; }
            private set {
                this.basePath = value;
                if (Application.isEditor) {
                    this.basePath = this.basePath.ToLower();
                    if (this.basePath.IndexOf("gameserver.example") > 0 && this.basePath.IndexOf("dev") < 0) {
                        this.basePath = "http://dev.gameserver.example/";
                    }
                }
            }
        }

        private string eventServerIp = string.Empty;
        public string EventServerIp { get { return eventServerIp; } private set { eventServerIp = value; } }

        private int eventServerTcpPort = 0;
        public int EventServerTcpPort { get { return this.eventServerTcpPort; } private set { this.eventServerTcpPort = value; } }

        private int eventServerUdpPort = 0;
        public int EventServerUdpPort { get { return this.eventServerUdpPort; } private set { this.eventServerUdpPort = value; } }

        /// <summary>
        /// Stays "Muse" unless the imported JSON supplies another value.
        /// </summary>
        private string socialNetwork = "Muse";
        public string SocialNetwork { get { return this.socialNetwork; } private set { this.socialNetwork = value; } }

        /// <summary>
        /// Returns null for a null or unsuccessful reply; a Result that is not a JsonObject makes
        /// the cast throw.
        /// </summary>
        public static SystemSetting Parse(JSON json) {
            if (json != null) {
                if (json.Success) {
                    return (SystemSetting)JsonConvert.Import(typeof(SystemSetting), ((Jayrock.Json.JsonObject)json.Result).ToString());
                }
            }
            return null;
        }
    }
}
