/*
 * Holds one class of users: its ID, name and member list.
 */
using System;
using System.Collections.Generic;

namespace DorriRo_SDK.Models
{
    public class RemoteClass
    {
        string name = "";

        List<RemoteUser> users = new List<RemoteUser>();

        private int id;

        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;

            }
        }

        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// GetFriends replaces this list after sorting it. The getter hands out the live list, so
        /// changes callers make to it change the class.
        /// </summary>
        public List<RemoteUser> Members
        {
            get
            {
                return users;
            }
            set
            {
                users = value;
            }
        }

        public void Reorder(string myUsername)
        {
        }

    }
}
