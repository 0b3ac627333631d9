/*
 * Config stores a menu name and a Multiple flag that defaults to false; ToConfig carries no data.
 */
using System;

public class Config : Attribute {
	public bool Multiple;
	public string MenuName;

	public Config(string menuName,  bool multiple = false) {		
		Multiple = multiple;
		MenuName = menuName;
	}
}

public class ToConfig : Attribute { }
