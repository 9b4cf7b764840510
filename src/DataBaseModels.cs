/*
 * Serializable records for log, player, whitelist, skill, piece, recipe and group rows, all made
 * of public properties except one field on DbWhitelist. Only DbLog has behaviour: its ToJson
 * builds a JSON object by hand from its one-letter properties, which default to empty strings.
 */


namespace VRPCore
{
    [System.Serializable]
    public class DbLog
    {
        public string p { get; set; } = "";
        public string s { get; set; } = "";
        public int m { get; set; }
        public string i { get; set; } = "";
        public string a { get; set; } = "";
        public string b { get; set; } = "";
        public string c { get; set; } = "";
        public string r { get; set; } = "";

        /// <summary>
        /// Keys match the property names. m is written as a bare number and the rest as quoted
        /// strings. Each string passes through Escape, which puts a backslash before each
        /// backslash and double quote and turns null into an empty string.
        /// </summary>
        public string ToJson()
        {
            return $"{{\"p\":\"{Escape(p)}\",\"s\":\"{Escape(s)}\",\"m\":{m},\"i\":\"{Escape(i)}\",\"a\":\"{Escape(a)}\",\"b\":\"{Escape(b)}\",\"c\":\"{Escape(c)}\",\"r\":\"{Escape(r)}\"}}";
        }

        private string Escape(string str)
        {
            return str?.Replace("\\", "\\\\").Replace("\"", "\\\"") ?? "";
        }
    }
    [System.Serializable]
    public class DbPlayer
    {
        public string player { get; set; }
    }

    [System.Serializable]
    public class DbWhitelist
    {
        public int pid { get; set; }
        public int cid { get; set; }
        public string steamid { get; set; }
        public string charactername { get; set; }
        public bool isnew { get; set; }
        public bool permadeath { get; set; }
        public string season { get; set; }
        public int admincharacter { get; set; }

        /// <summary>
        /// A public field, unlike the other members, which are properties.
        /// </summary>
        public bool isAuthenticating;       // only sent to server
    }

    [System.Serializable]
    public class DbWhitelistNew
    {
        public int pid { get; set; }
        public int cid { get; set; }
        public string steamid { get; set; }
        public string charName { get; set; }
    }

    [System.Serializable]
    public class DbSkills
    {
        public string charactername { get; set; }
        public string skill { get; set; }
        public int cap { get; set; }
    }

    /// <summary>
    /// Has the same members as DbRecipe.
    /// </summary>
    [System.Serializable]
    public class DbPieces
    {
        public string itemName { get; set; }
        public string recipeName { get; set; }
        public string groups { get; set; }
        public int is_enabled { get; set; }
        public bool deleted { get; set; }
    }

    [System.Serializable]
    public class DbGroup
    {
        public string charactername { get; set; }
        public string craftgroup { get; set; }
        public bool deleted { get; set; }
    }

    [System.Serializable]
    public class DbRecipe
    {
        public string itemName { get; set; }
        public string recipeName { get; set; }
        public string groups { get; set; }
        public int is_enabled { get; set; }
        public bool deleted { get; set; }
    }

}
