/*
 * Serializable struct that wraps a raw byte array of vibration data.
 */
using System;

namespace CalteRia.System.Input;

[Serializable]
public struct SwitchVibrationData
{
	public byte[] Data;
}
