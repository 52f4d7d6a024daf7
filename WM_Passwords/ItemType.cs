/*
 * Classifies an item as a folder or a password, with NotSet meaning neither yet.
 */
namespace WM_Passwords
{
    public enum ItemType { Folder, Password, NotSet } 
}
