namespace Mirelor.Mobile.CustomControls
{
    /// <summary>
    /// Alignment option for image
    /// </summary>
    public enum BitmapAlignment
    {
        /// <summary>
        /// Explicit values 0 to 2; Start is the default alignment.
        /// </summary>
        Start = 0,
        Center = 1,
        End = 2
    }
}
