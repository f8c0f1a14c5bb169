namespace Mirelor.Mobile.CustomControls
{
    /// <summary>
    /// Scale option for image
    /// </summary>
    public enum BitmapStretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3,
        /// <summary>
        /// Aliases of Uniform and UniformToFill; ToString may return either name.
        /// </summary>
        AspectFit = 2,
        AspectFill = 3
    }
}
