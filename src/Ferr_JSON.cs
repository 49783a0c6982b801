/*
 * Parses text into a Ferr_JSONValue, reporting errors through the static failed and error fields
 * instead of throwing, and splits text on a delimiter outside quotes. Each Parse resets those
 * fields, so check them before the next call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Ferr_JSON {
	
	//whether the parse operation we just did failed.
	public static bool failed = false;
	//If it failed, what the error was.
	public static Exception error = null;
	
	//this method needs to be able to report a parse error.
	public static Ferr_JSONValue Parse(string aText){
		Ferr_JSONValue value = null;
		
		failed = false;
		error = null;
		
		try{
			value = new Ferr_JSONValue();
			value.FromString(aText);
		}catch(Exception exc){
			error = exc;
			failed = true;
		}
		
		// After a failure this may be a partly filled value rather than null.
		return value;
		
	}
	
	public static Ferr_JSONValue MakeShallow(object obj){
		return new Ferr_JSONValue();
		
	}
	
	public static string[] _Split(string aText, char aDelimeter, bool aOuterOnly=false){
		List<string> elements = new List<string>();
		string curString = string.Empty;
		bool inQuotes = false;
		int outerSquareBracket = 0;
		for(int i = 0; i < aText.Length; i++){
			
			if(aText[i] == '\"')
				inQuotes = !inQuotes;
			if(aText[i] == '[' || aText[i] == '{')
				outerSquareBracket++;
			if(aText[i] == ']' || aText[i] == '}')
				outerSquareBracket--;
			
			// With aOuterOnly, delimiters inside brackets stay: "a,[b,c]" gives "a" and "[b,c]".
			if(aOuterOnly && outerSquareBracket > 0){
				curString += aText[i];
			}else{
				if(!inQuotes && aText[i] == aDelimeter){
					elements.Add(curString);
					curString = string.Empty;
				}else{
					curString += aText[i];
				}
			}
			
		}
		
		// A trailing delimiter adds no empty element, but "a,,b" keeps its middle empty string.
		if(curString != string.Empty){
			elements.Add(curString);
		}
		
		return elements.ToArray();
	}
}
