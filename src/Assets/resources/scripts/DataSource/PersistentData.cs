/*
 * Keeps one shared instance that holds purchase transactions and a version number for each
 * language locale, and stores it as AES-encrypted JSON under Unity's persistentDataPath. load
 * reads the file, decrypts it and rebuilds instance through parseJsonString, parseJsonData and
 * parseJSON. save runs the other way through toJSON and then encrypts. instance must be set by
 * load or reset before save or getJsonString can work, and playerData is not part of the JSON.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using LitJson;

public class PersistentData : MyJsonObject
{
	private List<IAPTransaction> transactions = new List<IAPTransaction>();
	// language version
	private Dictionary<string, int> languageDic = new Dictionary<string, int>();

	// player's data
	public Monster playerData;

	// ====== method area ======
	// constructor
	public PersistentData() {}

	// as a singleton:

	// declare an instance to access the singleton's content
	public static PersistentData instance = null;
	public static void reset() {
		instance = new PersistentData();
	}

	// methods
	public IAPTransaction saveTransaction(IAPProduct product) {
		// A full-version product is refused when any stored transaction is already full-version,
		// so at most one such entry is added this way. Other products are always appended, repeats
		// included. The method returns the new transaction, or null when the product is refused.
		bool bAllowSave = true;

		// to save a transaction, we should firstly check if the input product is a full version product...
		// if it is so, we will then check if player has already bought another full version product...
		if(product.isFullVersionProduct()) {
			foreach(var transaction in transactions) {
				if(IAPManager.isFullVersionProduct(transaction.productId)) {
					bAllowSave = false;
					break;
				}
			}
		}

		if(bAllowSave) {
			Const.Platform platformType = GameManager.getPlatform();
	        IAPTransaction trans = IAPTransaction.getInstance(product, platformType);
	        transactions.Add(trans);
	        return trans;
		}
		return null;
	}
	/// <summary>
	/// Returns the internal list itself rather than a copy, so any change the caller makes changes
	/// what gets saved.
	/// </summary>
	public List<IAPTransaction> getTransactions() {
		return transactions;
	}
	public void clearTransactions(bool bKeepFullVersion = true) {
		IAPTransaction fullVersionTransaction = null;
		// Only the first full-version transaction found is kept. When bKeepFullVersion is false,
		// the list ends up empty.
		if(bKeepFullVersion) {
			foreach(IAPTransaction trans in transactions) {
				if(IAPManager.isFullVersionProduct(trans.productId)) {
					fullVersionTransaction = trans;
					break;
				}
			}
		}

		transactions.Clear();

		if(fullVersionTransaction != null) {
			transactions.Add(fullVersionTransaction);
		}
	}

	// file system
	public static string getDirPath() {
		return Application.persistentDataPath + "/_persistent_data";
	}
	public static string getFilePath() {
		return getDirPath() + "/PersistentData.gd";
	}

	public static string getJsonString() {
		// Throws if instance is still null, so load or reset must run first.
		string jsonString = instance.toJSON().ToJson();
		return jsonString;
	}
	public static bool parseJsonString(string content) {
		try {
			JsonData jsonobj = JsonMapper.ToObject(content);
			
			// A root that is an array or a scalar returns false, and instance is left untouched.
			if(jsonobj != null && jsonobj.IsObject) {
				return parseJsonData(jsonobj);
			}
			return false;
		}
		catch(System.Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}
	public static bool parseJsonData(JsonData jsonobj) {
		try {
			// instance is replaced before parsing starts, so a parse that fails partway leaves a
			// fresh object that holds only the fields read so far.
			instance = new PersistentData();
			bool bSuccess = instance.parseJSON(jsonobj);
			
			return bSuccess;
		}
		catch(System.Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}
	// write the game status data into file...
	public static void save() {
		try {
			if(instance != null) {
				// check dir
				string dirPath = getDirPath();
				System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(dirPath);
				// The directory is created before the write, so the first save on a device does
				// not fail for lack of a folder.
				if(dirInfo != null && !dirInfo.Exists) {
					dirInfo.Create();
				}

				// write file
				string content = instance.toJSON().ToJson();
				// load decrypts with this same key, so the two calls must stay in step.
				content = Common.Cryptography.AES.Encrypt(content, "<persistent-data-key>");

				string filepath = getFilePath();
				MyUtils.writeFile(filepath, content);
			}
			else {
				MyUtils.logWarning("there is no instance existed! can't save data...");
			}
		}
		catch(System.Exception e) {
			MyUtils.logWarning("get an exception: " + e);
		}
	}
	// read game status from file
	public static PersistentData load(bool bForce = false) {
		// The file is read only when there is no instance yet or bForce is set. Otherwise the
		// cached instance is returned.
		if(instance == null || bForce) {
			try {
				string filepath = getFilePath();
				if(System.IO.File.Exists(filepath)) {
					long fileSize = MyUtils.getFileSize(filepath);
					fileSize /= 1024;
					string content = MyUtils.readFile(filepath);
					content = Common.Cryptography.AES.Decrypt(content, "<persistent-data-key>");

					// The result is not checked. If JsonMapper throws before parseJsonData runs,
					// instance keeps its earlier value, which is null on a first load.
					parseJsonString(content);
				}
				else {
					MyUtils.logWarning("cannot find the game data file!");
					// With no file present, the caller gets an empty instance.
					reset();
				}
			}
			catch(System.Exception e) {
				MyUtils.logWarning("get an exception: " + e);
			}
		}
		return instance;
	}

	public void clearLanguageDic() {
		languageDic.Clear();
	}
	/// <summary>
	/// Adds the locale or overwrites its version, so calling this again for the same locale
	/// replaces the old value.
	/// </summary>
	public void setLanguageVersion(string locale, int version) {
		if(!languageDic.ContainsKey(locale)) {
			languageDic.Add(locale, version);
		}
		else {
			languageDic[locale] = version;
		}
	}
	public int getLanguageVersion(string locale) {
		if(languageDic.ContainsKey(locale)) {
			return languageDic[locale];
		}
		// An unknown locale reads as version 0.
		return 0;
	}

	// json
	override public JsonData toJSON() {
		JsonData jsonData = new JsonData();
		jsonData.SetJsonType(JsonType.Object);

		// construct a json object from a generic list
		jsonData["transactions"] = MyJsonObject.List2JsonArray<IAPTransaction>(transactions);
		jsonData["languageDic"] = MyJsonObject.Dic2JsonObject<string, int>(languageDic);
		return jsonData;
	}
	/// <summary>
	/// Keys that are missing leave the current values as they are, which for a freshly created
	/// instance means empty collections.
	/// </summary>
	override public bool parseJSON(JsonData jsonData) {
		try {
			IDictionary<string, JsonData> jsonObj = jsonData.AsObject;
			if(jsonObj.ContainsKey("transactions")) {
				transactions = MyJsonObject.JsonArray2List<IAPTransaction>(jsonObj["transactions"], false);
			}
			if(jsonObj.ContainsKey("languageDic")) {
				languageDic = MyJsonObject.JsonObject2Dic(jsonObj["languageDic"]);
			}
			return true;
		}
		catch(System.Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}

}
