/*
 * Wraps a YouTube Video as a file-system file. The internal constructor copies the video's fields
 * and uses the first thumbnail's URL as Thumbnail. Fields copied from the video can only be set
 * inside the class, while description, category, keywords and location point can be set from
 * outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.Google.YouTube;

namespace Obvovia.Phone.FileSystem
{
  public class YouTubeVideo : FileSystemFile
  {
    public YouTubeVideo()
    {
    }

    internal YouTubeVideo(Video video)
    {
      Id = video.VideoId;
      Name = video.Title;
      Uri = video.Uri;
      ETag = video.ETag;
      Link = new Uri(video.Link);
      Thumbnails = video.Thumbnails;
      Description = video.Description;
      Category = video.Category;
      Keywords = video.Keywords;
      Location = video.Location;
      IsPrivate = video.IsPrivate;
      NoEmbed = video.NoEmbeded;
      Where = video.Where;

      // Thumbnail stays unset when the list is null or empty; the first entry is taken, not the
      // largest.
      if (video.Thumbnails != null)
      {
        var thumbnail = video.Thumbnails.FirstOrDefault();

        if (thumbnail != null)
        {
          Thumbnail = thumbnail.Url;
        }
      }

    }

    public string Uri { get; private set; }

    public string ETag { get; private set; }

    public string Location { get; private set; }

    public bool IsPrivate { get; private set; }

    public bool NoEmbed { get; private set; }

    public IList<Thumbnail> Thumbnails { get; private set; }

    public string Description { get; set; }

    public Category Category { get; set; }

    public string Keywords { get; set; }

    public GeoPoint Where { get; set; }

    public override string ContentType
    {
      get
      {
        // Videos report no content type, as an empty string rather than null.
        return String.Empty;
      }
    }

  }
}
