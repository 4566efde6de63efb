/*
 * Holds one search criterion: a named rule, a comparison mode, and either an integer or a string
 * operand.
 */
namespace CalteRia.System.Networking;

public struct NetworkFindRules
{
    public string RuleName;
    public int Value; 
    public string StringValue;
    public NetworkFindComparion Comparion;

    public NetworkFindRules(string name, int value, NetworkFindComparion comparion)
    {
        RuleName = name;
        Value = value;
        Comparion = comparion;
        StringValue = "";
    }

    public NetworkFindRules(string name, string value, NetworkFindComparion comparion)
    {
        RuleName = name;
        StringValue = value;
        Comparion = comparion;
        Value = 0;
    }

    /// <summary>
    /// A string rule made with a null or empty value reads as an integer rule with Value 0.
    /// </summary>
    public bool IsStringRule { get => !string.IsNullOrEmpty(StringValue); }
}
