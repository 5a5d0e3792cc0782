/// <summary>
/// Exhibition kinds with explicit values 0 to 3; NONE is the default value.
/// </summary>
public enum ExhibitionType
{
    NONE = 0,
    Public = 1,
    Private = 2,
    Demo = 3
}
