/*
 * Supplies fixed sample data for a photo view: a photo view model with a hard-coded title, remote
 * image, three sample comments and a visible comment editor. It also defines the comment view
 * model that PhotoViewModel fills from real comments, plus a sample subclass of it. Nothing here
 * reads the file system, and each list or image is rebuilt on every read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Obvovia.Phone.FileSystem;
using System.Windows.Media.Imaging;

namespace Obvovia.Phone
{
    /// <summary>
    /// Properties here are not declared as overrides, so they hide the base class members of the
    /// same names rather than replacing them.
    /// </summary>
    public class FakePhotoViewModel : PhotoViewModel
    {
        /// <summary>
        /// A null item makes the base constructor skip the photo branch, so the base state stays
        /// empty: no item, no photo, and a scale of 0.
        /// </summary>
        public FakePhotoViewModel()
            : base("", null)
        {
        }

        public string Title
        {
            get { return "Lorem Ipsum"; }
        }

        public ImageSource Content
        {
            get
            {
                // A new BitmapImage is created on every read, so each binding evaluation starts a
                // fresh load from the remote address.
                return new BitmapImage
                {
                    UriSource = new Uri("http://allfinearts.com/wp-content/uploads/2007/12/beautiful-2ddrawings-2d39.jpg")
                }; 
            }
        }

        public bool AddingCommentEnabled
        {
            get
            {
                return true;
            }
        }

        public IList<CommentViewModel> Comments
        {
            get
            {
                // A fresh list is built on each read, and CreatedDate holds ready-made text
                // instead of going through GetFriendlyTime.
                return new List<CommentViewModel>
                {
                    new FakeCommentViewmodel
                    {
                        UserName = "Anna Johansen", 
                        Message = "Lorem ipsum dolor sit amet, consectetur adipiscing elit.", 
                        UserImage = "http://upload.wikimedia.org/wikipedia/commons/thumb/d/db/Crystal_Clear_kdm_user_female.png/38px-Crystal_Clear_kdm_user_female.png",
                        CreatedDate = "1 day ago" 
                        
                    },
                    new FakeCommentViewmodel
                    {
                        UserName = "Britney Johnson", 
                        Message = "Pellentesque ac quam quis sapien molestie consectetur vitae quis nibh. Integer non nunc vitae purus tincidunt sollicitudin.", 
                        UserImage = "http://upload.wikimedia.org/wikipedia/commons/thumb/d/db/Crystal_Clear_kdm_user_female.png/38px-Crystal_Clear_kdm_user_female.png",
                        CreatedDate = "5 hour ago"
                    },
                    new FakeCommentViewmodel
                    {
                        UserName = "Patricia Smith", 
                        Message = "Vivamus lectus lacus, sagittis ac rutrum et, consequat at sem. Donec at nunc euismod eros commodo elementum. Quisque vitae sollicitudin neque. Aenean in enim mi.", 
                        UserImage = "http://upload.wikimedia.org/wikipedia/commons/thumb/d/db/Crystal_Clear_kdm_user_female.png/38px-Crystal_Clear_kdm_user_female.png", 
                        CreatedDate = "1 hour ago"
                    }
                };
            }
        }

        public Visibility CommentEditorVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// A plain property bag with no change notification, so values must be set before the object is
    /// bound.
    /// </summary>
    public class CommentViewModel
    {
        public string Message { get; set; }
        public string UserName { get; set; }
        public string UserImage { get; set; }
        /// <summary>
        /// ConvertCollection sets this to Collapsed when the commenter has a null thumbnail.
        /// </summary>
        public Visibility UserImageVisibility { get; set; }
        public string CreatedDate { get; set; }
    }

    /// <summary>
    /// Redeclares four properties, so the initializers in Comments set these rather than the base
    /// ones; UserImageVisibility is not redeclared and keeps the default Visible.
    /// </summary>
    public class FakeCommentViewmodel : CommentViewModel
    {
        public string UserName { get; set; }
        public string Message { get; set; }
        public string UserImage { get; set; }
        public string CreatedDate { get; set; }
    } 
}
