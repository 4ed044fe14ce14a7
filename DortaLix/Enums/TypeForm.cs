namespace DortaLix.Enums
{
    /// <summary>
    /// The kinds of list form that a layout is designed for.
    /// </summary>
    public enum TypeForm
    {
        New,
        Edit,
        Display
    }
}
