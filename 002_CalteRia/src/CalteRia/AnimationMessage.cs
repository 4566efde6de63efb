/*
 * Serializable animation messages: one carries a text payload, the other a sound reference whose
 * ID is stored through SoundFilename.
 */
using System.Xml.Serialization;
using CalteRia.Audio;
using CalteRia.System.Serializer;

namespace CalteRia;

[ParisSerializable]
public abstract class AnimationMessage
{
    protected AnimationMessage()
    {
    }
}

public class AnimationStringMessage : AnimationMessage
{
    public string Data { get; set; } = "";
}

public class AnimationAudioMessage : AnimationMessage
{
    public string SoundFilename
    {
        get { return _sndID.ID; }
        set { _sndID.ID = value; }
    }

    private SoundID _sndID = new SoundID();

    /// <summary>
    /// Left out of XML, so the ID is saved only once, through SoundFilename.
    /// </summary>
    [XmlIgnore]
    public SoundID SndID
    {
        get { return _sndID; }
    }
}
