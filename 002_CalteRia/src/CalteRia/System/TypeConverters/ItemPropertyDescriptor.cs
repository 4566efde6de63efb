/*
 * Describes a property whose value is fixed when it is constructed. GetValue returns that value
 * for any component, SetValue and ResetValue have no effect, and the value is never marked for
 * serialisation.
 */
using System;
using System.ComponentModel;


namespace CalteRia.System.TypeConverters
{
	public class ItemPropertyDescriptor : PropertyDescriptor
	{
		private object _value;

		public ItemPropertyDescriptor(string name, object value)
			: base(name, null)
		{
			_value = value;
		}

		public override bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public override object GetValue(object component)
		{
			return _value;
		}

		public override Type PropertyType
		{
			get
			{
				// A null value reports its type as object, because there is no instance to
				// inspect.
				return _value == null ? typeof(object) : _value.GetType();
			}
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}

		public override Type ComponentType
		{
			get
			{
				return typeof(object);
			}
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
		}
	}
}
