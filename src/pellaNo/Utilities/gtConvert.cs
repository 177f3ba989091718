using UnityEngine;
using System.Collections.Generic;
using System;
namespace pellaNo.Utilities {
    public class gtConvert {

        /// <summary>
        /// Turns a string into a Color object. String expected to be of the form '#FF0000FF' 
        /// </summary>
        /// <param name="strColor">A string beginning with an octothorpe (b.c. it's a computer string. Git it?) and followed by RGBA values</param>
        /// <returns>A color object equivalent to the color given in strColor</returns>
        public static Color ConvertStringToColor(string strColor) {
            // The leading '#' is optional. It is stripped first so that the length check counts
            // hex digits only.
            if(!string.IsNullOrEmpty(strColor) && strColor[0] == '#') {
                strColor = strColor.Remove(0, 1);
            }
            if(string.IsNullOrEmpty(strColor) || (strColor.Length != 6 && strColor.Length != 8)) {
                gtLogger.LogError("game", "The string color {0} is an invalid format", strColor);
                return Color.white;
            }
            // With 6 digits, alpha defaults to ff. Example: "#FF000080" gives r 1, g 0, b 0, a
            // 128/255 ≈ 0.502.
            char[] rgbOrder = strColor.ToCharArray(0, 6);
            char[] aOrder = new char[2] { 'f', 'f' };
            if(strColor.Length == 8) {
                aOrder = strColor.ToCharArray(6, 2);
            }
            Color c;
            c.r = (Hex(rgbOrder[0]) << 4 | Hex(rgbOrder[1])) / 255f;
            c.g = (Hex(rgbOrder[2]) << 4 | Hex(rgbOrder[3])) / 255f;
            c.b = (Hex(rgbOrder[4]) << 4 | Hex(rgbOrder[5])) / 255f;
            c.a = (Hex(aOrder[0]) << 4 | Hex(aOrder[1])) / 255f;
            return c;
        }

        /// <summary>
        /// A helper function to convert hex char values to their decimal representation
        /// </summary>
        /// <param name="hexVal"></param>
        /// <returns>The decimal value of each Hex char</returns>
        private static char Hex(char hexVal) {
            // The returned char is used as a number from 0 to 15. Any other character logs an
            // error and counts as 15.
            if(hexVal >= '0' && hexVal <= '9') return (char)(hexVal - '0');
            if(hexVal >= 'a' && hexVal <= 'f') return (char)(hexVal - 'a' + 10);
            if(hexVal >= 'A' && hexVal <= 'F') return (char)(hexVal - 'A' + 10);
            gtLogger.LogError("game", "Invalid Hex character: {0}", hexVal);
            return (char)15;
        }

        /// <summary>
        /// A convenience function to convert a value from deserialized json.
        /// Uses System.Convert to convert value to the desired type. For the
        /// less popular types, this will throw an exception but it's easy enough to do manually.
        /// 
        /// This function will not work on arrays, for conversions on given array indexes, do the conversion manually.
        /// </summary>
        /// <typeparam name="T">The type we want the value converted to. Can support basic types including bool, intXX, floatXX, and string</typeparam>
        /// <param name="parsedJson">A Dictionary of strings to values containing the value we want to parse</param>
        /// <param name="key">The key with which to parse the value</param>
        /// <param name="defaultVal">The value to use if we don't find the key</param>
        /// <returns></returns>
        public static T ConvertJsonValue<T>(Dictionary<string, object> parsedJson, string key, [System.Runtime.InteropServices.Optional] T defaultVal) {
            // When defaultVal is omitted, it is default(T). A null dictionary throws.
            if(!parsedJson.ContainsKey(key)) {
                return defaultVal;
            }
            // int and double go through Convert, so any boxed numeric type works. Every other T is
            // a direct unbox, which throws when the boxed type differs, for example when float is
            // requested from a boxed double.
            if(typeof(T) == typeof(int)) {
                return (T)(object)Convert.ToInt32(parsedJson[key]);
            }
            if(typeof(T) == typeof(double)) {
                return (T)(object)Convert.ToDouble(parsedJson[key]);
            }
            return (T)parsedJson[key];
        }
    }
}
