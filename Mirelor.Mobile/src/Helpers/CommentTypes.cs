/*
 * Choices for acting on a comment: cancel, edit or delete.
 */
using Plugin.InputKit.Shared.Controls;

namespace Mirelor.Mobile.Helpers
{
    public enum CommentTypes
    {
        Cancel, Edit, Delete
    }
}
