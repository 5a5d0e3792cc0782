/// <summary>
/// Four exhibition access roles with explicit integer values 0 to 3.
/// </summary>
public enum ExhibitionAccessRole
{
    Visitor = 0,
    Admin = 1,
    Speaker = 2,
    GrandMaster = 3
}
