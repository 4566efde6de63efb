/*
 * Attribute placed on editor properties with a function name; its ShouldPropertyBeVisible check
 * returns true for any object passed in.
 */
using System;


namespace CalteRia.System.Attributes
{
	public class ConditionalPropertyAttribute : Attribute
	{
		public delegate bool ConditionDelegate(object obj);

		private global::System.Reflection.MethodInfo _condition = null;
		private Type _type = null;

		public ConditionalPropertyAttribute(string funcName)
		{
		}

		public bool ShouldPropertyBeVisible(object obj)
		{
			return true;
		}
	}
}
