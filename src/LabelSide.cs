namespace ChestHeim
{
    /// <summary>The side of a chest that its label is on.</summary>
    internal enum LabelSide
    {
        Front,
        Back,
        Right,
        Left
    }
}
