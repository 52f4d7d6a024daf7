using System;
using System.Collections.Generic;

namespace WM_Passwords
{
    /// <summary>
    /// One entry of the list: a folder holding Items, or a password with the fields of Password.
    /// </summary>
    [Serializable]
    public class PwdItem : Password
    {
        private string title = String.Empty;
        private ItemType type = ItemType.NotSet;
        private List<PwdItem> items = new List<PwdItem>();

        public PwdItem()
        {
        }

        public PwdItem(string title)
        {
            this.title = title;
        }

        public string Title { get { return title; } set { title = value; } }
        public ItemType Type { get { return type; } set { type = value; } }
        public List<PwdItem> Items { get { return items; } set { items = value; } }
    }
}
