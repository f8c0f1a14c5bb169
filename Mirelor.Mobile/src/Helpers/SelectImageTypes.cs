/*
 * Options for picking an image: cancel, gallery, camera or remove.
 */
using Plugin.InputKit.Shared.Controls;

namespace Mirelor.Mobile.Helpers
{
    public enum SelectImageTypes
    {
        Cancel, Gallery, Camera, Remove
    }
}
