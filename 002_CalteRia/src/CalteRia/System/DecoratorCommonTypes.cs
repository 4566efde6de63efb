/*
 * String constants that hold assembly-qualified attribute type names, for use where a type must be
 * given by name.
 */
namespace CalteRia.System;

public static class DecoratorCommonTypes
{
	public const string TYPECONVERTER             =   "System.ComponentModel.TypeConverterAttribute, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
	public const string EXPANDABLEOBJECTATTRIBUTE =   "Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObjectAttribute, Xceed.Wpf.Toolkit";
}
