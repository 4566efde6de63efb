/*
 * MultiplayerInt and MultiplayerFloat hold one value for each player count from 1 to 6. Get picks
 * the slot for the current PlayerManager count, and With returns a copy with one slot replaced.
 * ParticleFXSystemDefinition and StringPair are serializable records with copy constructors and
 * IsValid checks that are kept out of XML. StringPair compares by its two strings.
 */
using Paris;
using CalteRia;
using CalteRia.Data;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using CalteRia.System;
using Paris.System;

namespace CalteRia.Game.Data
{
    [Serializable]
    public struct MultiplayerInt
    {
        /// <summary>
        /// Fixed at 6 independently of EngineSettings.MaxPlayers.
        /// </summary>
        public const Int32 MultiplayerMaxPlayers = 6;
        public Int32[] Values;

        public MultiplayerInt(params Int32[] values)
        {
            // When the length matches, Values takes the caller's array itself, not a copy;
            // otherwise Fail.Throw is called and, if execution continues, Values stays a zeroed
            // array. A default-initialised struct has a null Values array.
            Values = new Int32[MultiplayerMaxPlayers];

            if (values.Length == MultiplayerMaxPlayers)
                Values = values;
            else
                Paris.System.Utilities.Fail.Throw("Wrong size for values.");
        }

        // Get current.
        public Int32 Get()
        {
            // Math.Max lets zero players read the one-player slot; for example, 3 players read
            // Values[2].
            return Get(
                Math.Max(1, PlayerManager.Singleton.GetPlayerCount()));
        }

        public Int32 Get(Int32 numPlayers)
        {
            // Counts outside 1 to 6, such as 7, return 0 instead of throwing.
            if (numPlayers >= 1 && numPlayers <= MultiplayerMaxPlayers)
                return Values[(numPlayers - 1)];
            else
                return 0;
        }

        public MultiplayerInt With(Int32 numPlayers, Int32 value)
        {
            // Cloning leaves this instance unchanged; an out-of-range count returns an unchanged
            // copy.
            Int32[] valArray = (Int32[])Values.Clone();

            if (numPlayers >= 1 && numPlayers <= MultiplayerMaxPlayers)
                valArray[numPlayers - 1] = value;

            return new MultiplayerInt(valArray);
        }
    }

    [Serializable]
    public struct MultiplayerFloat
    {
        public const Int32 MultiplayerMaxPlayers = 6;
        public Single[] Values;

        public MultiplayerFloat(params Single[] values)
        {
            Values = new Single[MultiplayerMaxPlayers];

            if (values.Length == MultiplayerMaxPlayers)
                Values = values;
            else
                Paris.System.Utilities.Fail.Throw("Wrong size for values.");
        }

        // Get current.
        public Single Get()
        {
            // Same clamping as MultiplayerInt.Get: zero players reads the one-player slot.
            return Get(
                Math.Max(1, PlayerManager.Singleton.GetPlayerCount()));
        }

        public Single Get(Int32 numPlayers)
        {
            // Out-of-range counts return 0.0 instead of throwing.
            if (numPlayers >= 1 && numPlayers <= MultiplayerMaxPlayers)
                return Values[(numPlayers - 1)];
            else
                return 0.0f;
        }

        public MultiplayerFloat With(Int32 numPlayers, Single value)
        {
            // Cloning keeps the original array unchanged.
            Single[] valArray = (Single[])Values.Clone();

            if (numPlayers >= 1 && numPlayers <= MultiplayerMaxPlayers)
                valArray[numPlayers - 1] = value;

            return new MultiplayerFloat(valArray);
        }
    }

    [Serializable]
    [ParisSerializable]
    public class ParticleFXSystemDefinition
    {
        [ParticlePath]
        public String Path { get; set; } = "";

        public Single TimeLimit { get; set; } = 0.0f;
        public Single Delay { get; set; } = 0.0f;

        //
        // Default constructor. Required for serialization.
        //
        public ParticleFXSystemDefinition() { }

        //
        // Parameterized constructor.
        //
        public ParticleFXSystemDefinition(String path, Single timeLimit, Single delay)
        {
            Path = path;
            TimeLimit = timeLimit;
            Delay = delay;
        }

        //
        // Copy constructor.
        //
        public ParticleFXSystemDefinition(ParticleFXSystemDefinition other)
        {
            // Strings are immutable, so sharing Path with the source is harmless; a null source
            // throws NullReferenceException.
            Path = other.Path;
            TimeLimit = other.TimeLimit;
            Delay = other.Delay;
        }

        /// <summary>
        /// True only for a non-empty path; TimeLimit and Delay are not checked.
        /// </summary>
        [Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public Boolean IsValid => !String.IsNullOrEmpty(Path);
    }

    [Serializable]
    [ParisSerializable]
    public class StringPair
    {
        public String StringA { get; set; } = "";
        public String StringB { get; set; } = "";

        //
        // Default constructor. Required for serialization.
        //
        public StringPair() { }

        //
        // Parameterized constructor.
        //
        public StringPair(String stringA, String stringB)
        {
            StringA = stringA;
            StringB = stringB;
        }

        //
        // Copy constructor.
        //
        public StringPair(StringPair other)
        {
            StringA = other.StringA;
            StringB = other.StringB;
        }

        public override Int32 GetHashCode()
        {
            // The sum ignores order, so ("a","b") and ("b","a") hash the same while comparing
            // unequal, which is allowed for hash codes.
            return (ParisMath.GetDeterministicHashCode(StringA)
                    + ParisMath.GetDeterministicHashCode(StringB));
        }

        public override Boolean Equals(Object obj)
        {
            if (!(obj is StringPair))
                return false;

            // The is check above guarantees the as cast is non-null, so this defers to the ==
            // operator.
            return (this == obj as StringPair);
        }

        public static Boolean operator ==(StringPair left, StringPair right)
        {
            // The casts to Object make these null tests reference comparisons, which keeps them
            // from recursing into this operator.
            if ((Object)left == null && (Object)right == null)
                return true;

            if ((Object)left == null && (Object)right != null)
                return false;

            if ((Object)left != null && (Object)right == null)
                return false;

            // String == is ordinal and case-sensitive.
            return (left.StringA == right.StringA
                    && left.StringB == right.StringB);
        }

        public static Boolean operator !=(StringPair left, StringPair right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Both strings must be non-empty.
        /// </summary>
        [Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public Boolean IsValid => !String.IsNullOrEmpty(StringA) && !String.IsNullOrEmpty(StringB);

        public override String ToString()
        {
            // String.Concat treats null as empty, so two null parts give " | ".
            return String.Concat(StringA, " | ", StringB);
        }
    }
}
