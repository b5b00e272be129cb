/*
 * Parses an app-command URI into keyword values and can turn it into a scene change. The
 * constructor accepts only strings that start with a known scheme and strips that scheme. It then
 * rewrites a few bare commands into key=value form and splits the rest on '&'. Each recognised key
 * is stored twice: by KEYWORD in CmdKeywordHash for the typed getters, and by its raw text in
 * CmdKeywordParams, which Execute hands to GameManager before changing scene. A string with no
 * known scheme leaves both tables empty, so every getter falls back to its absent-key result.
 */
using UnityEngine;
using Torteza.Resource;
using System.Collections.Generic;
using Torteza;

namespace Gui
{
    public class AppCommand
    {
        const string SCHEME_DEFAULT = "sousei-appcommand://";
        readonly static string[] Scheme = { SCHEME_DEFAULT };

        public enum KEYWORD
        {
            GENERAL_ID,
            NATIVE_SCENE,
            URL,
        };

        Dictionary<KEYWORD, string> CmdKeywordHash = new Dictionary<KEYWORD, string>();
        Dictionary<string, object> CmdKeywordParams = new Dictionary<string, object>();

        /// <summary>
        /// Only these three raw keys are kept; any other key=value pair is parsed and then dropped.
        /// </summary>
        private static Dictionary<string, KEYWORD> CmdKeyTable = new Dictionary<string, KEYWORD>() {
            {"id", KEYWORD.GENERAL_ID},
            {"scene", KEYWORD.NATIVE_SCENE},
            {"url", KEYWORD.URL},
        };

        public AppCommand(string str)
        {
			string left = null;
            for (int i=0; i< Scheme.Length; ++i)
            {
				if (str.StartsWith(Scheme[i])) {
					// Replace removes every occurrence of the scheme text, not only the leading
					// one.
					left = str.Replace (Scheme [i], string.Empty);
					break;
				} 
			}
			if (left == null)
				return;// 定義されたスキーマのどれでもない場合が終了。

			// This runs before splitting, so only the start of the whole remainder is tested
			// against the bare command prefixes.
			left = ReplaceUnderCommand (left);

            // scheme 捨てる

            // '&'区切りでテーブルに登録
            char[] sep = { '&' };
            string[] cmdTmp = left.Split(sep, System.StringSplitOptions.None);

            CmdKeywordHash.Clear();

            foreach (var cmd in cmdTmp)
            {
                // The first '=' splits key from value, so "url=a=b" gives key "url" and value
                // "a=b"; pieces with no '=' are skipped.
                int pos = cmd.IndexOf('=');
                if (pos >= 0)
                {
                    string cmdString = cmd.Substring(0, pos);
        
                    // A trailing '=', as in "id=", leaves the value empty, and that empty value is
                    // still stored.
                    string valStr = string.Empty;

                    // '='の後は valStr
                    if (pos < cmd.Length - 1)
                    {
                        valStr = cmd.Substring(pos + 1, cmd.Length - (pos + 1));
                        // The test is on the value, not the key: a value ending in "url" is stored
                        // still escaped, and any other value is URL-decoded, so "a%20b" becomes "a
                        // b".
                        if (!valStr.EndsWith("url"))
                        {
                            string unescapeValStr = WWW.UnEscapeURL(valStr);
                            if (!unescapeValStr.Equals(valStr))
                            {
                                valStr = unescapeValStr;
                            }
                        }
                    }

                    // When a known key appears more than once, the later value replaces the
                    // earlier one because AddValue removes before adding.
                    if (CmdKeyTable.ContainsKey(cmdString))
                    {
                        KEYWORD word = CmdKeyTable[cmdString];
                        AddValue(word, valStr, cmdString );
                    }
                }
            }
        }


		/// <summary>
		/// Turns bare commands into key=value form: "sound_x" becomes "state=sound_x" and
		/// "play_voice_12" becomes "play_voice=12". Anything starting with "stop_voice",
		/// "screen_full_on" or "screen_full_off" becomes a fixed state value, and everything after
		/// the prefix is dropped. The checks run in sequence on the updated string, but each
		/// rewrite starts with "state=" or "play_voice=", so no later prefix matches again. Other
		/// strings pass through unchanged.
		/// </summary>
		private string ReplaceUnderCommand( string prm )
		{
			if ( prm.StartsWith("sound_") )
			{
				prm = "state="+prm;
			}

			if ( prm.StartsWith("play_voice_") )
			{
				prm = "play_voice="+prm.Replace("play_voice_","");
			}

			if ( prm.StartsWith("stop_voice") )
			{
				prm = "state=voice_stop";
			}

			if ( prm.StartsWith("screen_full_on") )
			{
				prm = "state=screen_full_on";
			}

			if ( prm.StartsWith("screen_full_off") )
			{
				prm = "state=screen_full_off";
			}


			return prm;
        }

        /// <summary>
        /// Does nothing unless a scene value was parsed and GetSceneByName maps it to something
        /// other than Scene.None; when it proceeds, all raw parameters are pushed, not just the
        /// scene.
        /// </summary>
        public void Execute()
        {
            string sceneName = GetValueString(KEYWORD.NATIVE_SCENE);
            if (!string.IsNullOrEmpty(sceneName)) {
                GameManager.Scene s = GameManager.GetSceneByName(sceneName);
                if (s != GameManager.Scene.None) {
                    GameManager.PushSceneParams(CmdKeywordParams);
                    GameManager.ChangeScene(s);            
                }
            }
        }
        
        /// <summary>
        /// Only the exact text "1" is true; "true", "0", an empty value and a missing key all give
        /// false.
        /// </summary>
        public bool GetValueBool(KEYWORD word)
        {
            if (!CmdKeywordHash.ContainsKey(word))
            {
                return false;
            }

            string val  = CmdKeywordHash[word];
            if ( val.CompareTo("1") == 0){
                return true;
            }
            return false;
        }

        /// <summary>
        /// The default applies only when the key is missing; a present value other than "1" still
        /// returns false.
        /// </summary>
        public bool TryGetValueBool(KEYWORD word, bool defaultValue)
        {
            if (!CmdKeywordHash.ContainsKey(word))
            {
                return defaultValue;
            }

            return GetValueBool(word);
        }

        /// <summary>
        /// Returns -1 both for a missing key and for text that int.TryParse rejects, so a real -1
        /// cannot be told apart from either.
        /// </summary>
        public int GetValueInt(KEYWORD word)
        {
            if (!CmdKeywordHash.ContainsKey(word))
            {
                return -1;
            }

            string val = CmdKeywordHash[word];
            int ret;
            if (int.TryParse(val, out ret))
            {
                return ret;
            }
            return -1;
        }

        /// <summary>
        /// A present but unparsable value such as "abc" gives -1, not defaultValue.
        /// </summary>
        public int TryGetValueInt(KEYWORD word, int defaultValue)
        {
            if (!CmdKeywordHash.ContainsKey(word))
            {
                return defaultValue;
            }
            return GetValueInt(word);


        }

        /// <summary>
        /// Null means the key was missing; an empty string means it was present with nothing after
        /// '='.
        /// </summary>
        public string GetValueString(KEYWORD word)
        {
            if (!CmdKeywordHash.ContainsKey(word))
            {
                return null;
            }

            return CmdKeywordHash[word];
        }

        public string TryGetValueString(KEYWORD word, string defaultValue)
        {
            if (!CmdKeywordHash.ContainsKey(word))
            {
                return defaultValue;
                
            }

            return GetValueString(word);
        }

        /// <summary>
        /// Keeps one value per keyword and one per raw key, with the last write winning; the
        /// constructor always passes the text before '=' as keyStr, so both tables are filled
        /// together.
        /// </summary>
        private void AddValue(KEYWORD word, string val, string keyStr = null)
        {
            if (CmdKeywordHash.ContainsKey(word))
            {
                CmdKeywordHash.Remove(word);
            }

            CmdKeywordHash.Add(word, val);
            if (!string.IsNullOrEmpty(keyStr))
            {
                if (CmdKeywordParams.ContainsKey(keyStr))
                {
                    CmdKeywordParams.Remove(keyStr);
                }
                CmdKeywordParams.Add(keyStr, val);
            }
        }
    }
}
