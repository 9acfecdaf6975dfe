using System.Text.RegularExpressions;
using UnityEngine;

// Checks on what the player types (account id, password, e-mail) and rich-text colouring of format parameters.
public static class StringUtils {
	// "a: {0}" -> "a: <color=#RRGGBBAA>{0}</color>", so the value inserted later by string.Format is coloured
	public static string appendColorTagForParameter(string text, Color color) {
		string hex = "#" + MyUtils.Color2Hex(color);
		// Also matches a format spec, so {1:N0} is wrapped whole.
		return Regex.Replace(text, @"\{\d+(:[^}]*)?\}", m => "<color=" + hex + ">" + m.Value + "</color>");
	}

	public static bool checkStringLength(string str, int minLength, int maxLength) {
		return str != null && str.Length >= minLength && str.Length <= maxLength;
	}

	public static bool isAlphaNumber(string str) {
		// Only ASCII letters and digits; empty or null gives false.
		return str != null && Regex.IsMatch(str, "^[a-zA-Z0-9]+$");
	}

	public static bool isValidEmail(string email) {
		// Checks only the shape: one @, no whitespace, and a dot after the @.
		return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	}
}
