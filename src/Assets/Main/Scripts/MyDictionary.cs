/*
 * A Dictionary whose Add combines a new value with any value already stored under the key, instead
 * of rejecting the duplicate. Values are summed for int, float and enum types, and strings are
 * concatenated.
 */
using System;
using System.Collections.Generic;


//Usage:
// MyDictionary<string, int> dict = new MyDictionary<string, int> ();


public class MyDictionary<TKey, TValue> : Dictionary<TKey, TValue> {
  public MyDictionary() : base() {
  }


  public MyDictionary(int capacity) : base(capacity) {
  }


  public static void log (string str) {
    MyUtils.log (str);
  } //log


  public static void logWarning (string str) {
    MyUtils.logWarning (str);
  } //logWarning


  public static void logError (string str) {
    MyUtils.logError (str);
  } //logError


  // adds the given value to any existing value
  public TValue Add (TKey key, TValue val) {
    if (ContainsKey (key)) {
      TValue tKeyType = this[key];
      if (typeof(TValue) == typeof(int)) {
        int iOrgVal = (int)Convert.ChangeType (tKeyType, typeof(int));
        int iAddVal = (int)Convert.ChangeType (val, typeof(int));
        this[key] = (TValue)(object)(iOrgVal + iAddVal);
      } else if (typeof(TValue) == typeof(float)) {
        float fOrgVal = (float)Convert.ChangeType (tKeyType, typeof(float));
        float fAddVal = (float)Convert.ChangeType (val, typeof(float));
        this[key] = (TValue)(object)(fOrgVal + fAddVal);
      } else if (typeof(TValue) == typeof(string)) {
        string orgStr = Convert.ToString (tKeyType);
        string addStr = Convert.ToString (val);
        this[key] = (TValue)(object)(orgStr + addStr);
      } else if (typeof(TValue).IsEnum) {
        // Enum values are summed through their int values, then boxed and cast back to the enum
        // type.
        int iOrgVal = Convert.ToInt32 (tKeyType);
        int iAddVal = Convert.ToInt32 (val);
        this [key] = (TValue)(object)(iOrgVal + iAddVal);
      } else {
        logWarning ("!!! the value type is not supported! " + typeof(TValue));
      }
      return this[key];
    } else {
      base.Add (key, val);
      return val;
    }
  } //add
}
