/*
 * Group and index of a chosen avatar; Index -1 marks empty.
 */
using ReadyPlayerMe;

public struct AvatarPosition
{
    public int Index;
    public OutfitGender Gender;

    public static AvatarPosition Empty => new AvatarPosition { Index = -1 }; 
    public bool IsEmpty => Index == -1;
}
