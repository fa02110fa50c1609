/*
 * Keeps an LDraw comment line's text without its leading "0 " and writes it back with that prefix
 * restored; inversion does nothing.
 */
using System.Text;
using System.Collections.Generic;

public class LDrawComment : LDrawPrimitive
{
	private string strValue;
	
	public LDrawComment()
	{}
	
	public LDrawComment(LDrawComment original) : this()
	{
		strValue = original.strValue;
	}
	
	public string StrValue
	{
		get{return "0 " + strValue;}
	}
	
	public override void invert()
	{
	}
	
	public override bool initWithLine(string line)
	{
		// Drops the first two characters, so "0 Author: x" stores "Author: x"; a line of two
		// characters or fewer stores empty.
		if(line.Length > 2)
			strValue = line.Substring(2, line.Length - 2);
		else
			strValue = string.Empty;
		
		return true;
	}
	
	public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
	{
		stringBuilder.Append("0 " + strValue);
	}
}
