using System.Collections;

using Jayrock.Json.Conversion;

namespace MelbeTix
{
    public partial class ScoreAction
    {
        /// <summary>
        /// Reads a getTopGamer reply: the envelope's result is an array of {name, score}. A reply
        /// that is not a successful envelope with a result gives an empty list.
        /// </summary>
        public static ArrayList ParseGamers(string data)
        {
            ArrayList _gamers = new ArrayList();
            JSON _json = JSON.Parse(data);
            if (_json != null && _json.Success && _json.Result != null)
            {
                _gamers.AddRange((Gamer[])JsonConvert.Import(typeof(Gamer[]), _json.Result.ToString()));
            }
            return _gamers;
        }

        /// <summary>
        /// Reads a getGameLeaders reply: the envelope's result is an array of
        /// {id, scoreSum, winSum, user}. A reply that is not a successful envelope with a result
        /// gives an empty list.
        /// </summary>
        public static ArrayList ParseGameLeaders(string data)
        {
            ArrayList _leaders = new ArrayList();
            JSON _json = JSON.Parse(data);
            if (_json != null && _json.Success && _json.Result != null)
            {
                _leaders.AddRange((GameLeader[])JsonConvert.Import(typeof(GameLeader[]), _json.Result.ToString()));
            }
            return _leaders;
        }
    }
}
