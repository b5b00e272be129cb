/*
 * Builds a CsvTable from an encrypted bundle path, prefixing params/ and appending the AES bundle
 * extension when either is missing, so item becomes params/item plus that extension.
 */
using Torteza.Resource;

namespace Torteza {
    /** CSV를 Load/Get 해주는 유틸리티 클래스 **/
    public class ParamTableUtility {

		private const string PREFIX_PATH = "params/";

        public ParamTableUtility() {
			
        }

		//Load Method
		public static CsvTable Load(string filePath, bool isMultiKey = false) {

			if (!filePath.StartsWith(PREFIX_PATH)) {
				filePath = PREFIX_PATH + filePath;
			}

			if (!filePath.EndsWith(AppConfig.AesAssetBundleExtension)) {
				filePath = filePath + AppConfig.AesAssetBundleExtension;
			}

			CsvTable csvTable = new CsvTable();

			AesBaseFileLoader loader = null;
			// A cached copy is loaded when present, otherwise the streaming copy; the returned
			// table stays empty until its IsDone turns true.
			if (ResourceManager.ExitsCache (filePath)) {
				loader = ResourceManager.LoadCacheAsync (filePath);
			} else {
				loader = ResourceManager.LoadStreamingAsync (filePath);
			}

			csvTable.Load (loader, isMultiKey);

			return csvTable;
		}
    }
}
