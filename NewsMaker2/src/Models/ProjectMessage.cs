/*
 * Holds one chat-style message for display; IsOwnMessage drives the layout, putting the message on
 * the right with the profile image in grid column 2, and otherwise on the left with column 0.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;

namespace NewsMaker2.Models
{
    public class ProjectMessage
    {
        public BitmapSource ImageProfile { get; set; }
        public string Fullname { get; set; }
        public DateTime When { get; set; }
        public string Message { get; set; }

        private bool ephemeral = false;
        private bool ownMessage = false;

        public bool IsEphemeral
        {
            get { return ephemeral; }
            set { ephemeral = value; }
        }

        public bool IsOwnMessage
        {
            get { return ownMessage; }
            set { ownMessage = value;  }
        }

        public string MessageTime
        {
            // Gives the day, abbreviated month and two-digit year, then the short time; the month
            // name and the time pattern follow the current culture.
            get { return When.ToString("dd MMM yy") + " " + When.ToShortTimeString(); }
        }

        public HorizontalAlignment Alignment
        {
            get
            {
                if (!ownMessage)
                    return HorizontalAlignment.Left;
                else
                    return HorizontalAlignment.Right;
            }

        }

        public int ProfileImageGridColumn
        {
            get
            {
                if (!ownMessage)
                    return 0;
                else
                    return 2;
            }
        }

    }
}
