/*
 * Lets GameObjectHandle be edited and serialised through its Guid. Strings convert to and from a
 * handle, and a handle converts to an InstanceDescriptor naming its Guid constructor. Anything
 * else is passed to GuidConverter.
 */
using CalteRia.GameObject;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;


namespace CalteRia.System.TypeConverters
{
	public class GameObjectHandleTypeConverter : GuidConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(global::System.ComponentModel.Design.Serialization.InstanceDescriptor) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// A string that is not a valid Guid is swallowed here and produces a handle around
				// Guid.Empty, rather than an error.
				Guid guid = Guid.Empty;
				try
				{
					guid = new Guid((string)value);
				}
				catch (Exception)
				{ }
				
				return new GameObjectHandle(guid);
			}
			else
			{
				return base.ConvertFrom(context, culture, value);
			}
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is GameObjectHandle)
			{
				// The string form is whatever the handle's ToString returns.
				return string.Format("{0}", value);
			}
			else if (destinationType == typeof(global::System.ComponentModel.Design.Serialization.InstanceDescriptor) && value is GameObjectHandle)
			{
				GameObjectHandle property = (GameObjectHandle)value;

				// If GameObjectHandle has no constructor taking a single Guid, the request falls
				// through to the base converter.
				ConstructorInfo constructorInfo = typeof(GameObjectHandle).GetConstructor(new[] { typeof(Guid) });

				if (constructorInfo != null)
				{
					return new global::System.ComponentModel.Design.Serialization.InstanceDescriptor(constructorInfo, new object[] { property.Id });
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
