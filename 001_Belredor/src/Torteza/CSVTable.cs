/*
 * Holds rows of a comma-separated table keyed by their first column, or by the first two columns
 * joined with a dash. Load takes an AES loader and registers ProcessAesLoading with Main as a
 * check. Once the loader reports done, the first text asset is parsed by LoadTextAsset, the loader
 * is released and IsDone is set. Lookups return empty values until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torteza.Resource;
using UnityEngine;

namespace Torteza {
	public class CsvTable {

		private const int COLUMN_NAME = 1;
		private const int COLUMN_DESCRIPTION = 2;

		private Dictionary<string, string[]> rowTable = new Dictionary<string, string[]>();

		private AesBaseFileLoader loader;
		/// <summary>
		/// Stays false until ProcessAesLoading has parsed the loaded asset.
		/// </summary>
		public bool IsDone = false;
		private bool isMultiKey = false;

		public CsvTable() {
		}

		public void Dispose(){
			if (loader != null) {
				loader.Dispose (true);
				loader = null;
			}
			rowTable.Clear();
		}

		public void Load(AesBaseFileLoader _loader, bool _isMultiKey){

			loader = _loader;

			isMultiKey = _isMultiKey;

			if (loader != null) {
				//로드 체크 구문 등록
				Main.RegistProceses (ProcessAesLoading);
			}
		}

		public void LoadTextAsset(TextAsset textAsset){

			String data = textAsset.text;

			StringReader reader = new StringReader(data);
			while (reader.Peek() > -1){
				String line = reader.ReadLine();
				// Every double quote is removed and splitting is on plain commas, so a quoted
				// field that contains a comma splits into separate columns; the two-character
				// sequence backslash-n becomes a real newline.
				line = line.Replace("\"","");
				String[] column = line.Split(',');
				var contents = new List<string>();
				foreach(string t in column){
					contents.Add(t.Replace("\\n", "\n"));
				}

                string key;
                if (this.isMultiKey)
                {
                    // For example the row 10,2,Sword gets the key 10-2; multi-key rows need at
                    // least two columns.
                    key = contents[0] + "-" + contents[1];
                }
                else
                {
                    key = contents[0];
                }

                // A repeated key replaces the earlier row, so the last occurrence wins.
                if (this.rowTable.ContainsKey(key))
                {
                    this.rowTable.Remove(key);
                }
                this.rowTable.Add(key, contents.ToArray());
            }
		}

		private bool ProcessAesLoading(){
			// Returns false while the loader is still pending and true once the table is filled
			// and the loader disposed.
			if (loader.IsDone ()) {

				TextAsset[] textAssets = loader.GetTextAssets ();
				if (textAssets != null && textAssets.Length > 0) {
					LoadTextAsset (textAssets [0]);
				}

				loader.Dispose (true);
				loader = null;

				IsDone = true;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns an empty string both when the id is unknown and when the row has fewer columns
		/// than requested; column 0 is the key column itself.
		/// </summary>
		public string GetStringAt(string id, int column) {

			if (rowTable.ContainsKey(id)) {
				if(column < rowTable[id].Length)
					return rowTable[id][column];
				else
					return string.Empty;
			} 

			return string.Empty;
		}

		public string GetName(string id) {
			return GetStringAt(id, COLUMN_NAME);
		}

		public string GetDescription(string id) {
			return GetStringAt(id, COLUMN_DESCRIPTION);
		}

		public List<string> GetParams(string id) {
			List<string> result = new List<string>();
			if (rowTable.ContainsKey(id)) {
				string[] array = rowTable[id];
				foreach (string item in array) {
					result.Add(item);
				}
			}
			return result;
		}

        public List<string> GetParamsByMultiKey(string id1, string id2)
        {
            List<string> result = new List<string>();
            string key = id1 + "-" + id2;
            if (rowTable.ContainsKey(key))
            {
                string[] array = rowTable[key];
                foreach (string item in array)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by the caller affect this table.
        /// </summary>
        public Dictionary<string, string[]> GetTableData() {
			return this.rowTable;
		}
	}
}
