// Stand-in for the FlickrNet library together with Flickr's web service, which can't be had here.
// The service runs in process: its members are read from members.txt, what it is given stays in
// memory for the life of the process, and uploaded files are kept in a folder under the temp
// directory. It has only the members that FlickrEngine calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace FlickrNet {
    public class FlickrApiException : Exception {
        public FlickrApiException(string message) : base(message) { }
    }

    public enum AuthLevel { Delete }

    public class FoundUser {
        public string UserId { get; internal set; }
    }

    public class Auth {
        public string Token { get; internal set; }
        public FoundUser User { get; internal set; }
    }

    public class UserStatus {
        public long BandwidthMax { get; internal set; }
        public long BandwidthUsed { get; internal set; }
        public long FilesizeMax { get; internal set; }
        public long UploadedVideo { get; internal set; }
        public long RemainingVideos { get; internal set; }
        public bool IsPro { get; internal set; }
    }

    public class Person {
        public string UserId { get; internal set; }
        public string UserName { get; internal set; }
        public string Location { get; internal set; }
        public Uri BuddyIconUrl { get; internal set; }
    }

    public class Size {
        public string Label { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public string Source { get; internal set; }
    }

    public class Sizes {
        public List<Size> SizeCollection { get; } = new List<Size>();
    }

    public class Photoset {
        public string PhotosetId { get; internal set; }
        public string Url { get; internal set; }
    }

    public class PhotoInfoTag {
        public string Raw { get; internal set; }
    }

    public class PhotoInfo {
        public DateTime DateUploaded { get; internal set; }
        public bool IsFavorite { get; internal set; }
        public List<PhotoInfoTag> Tags { get; internal set; }
    }

    public class Flickr {
        // A free account's limits, as the service sets them.
        private const long BandwidthMax = 300L << 20, FilesizeMax = 30L << 20, VideosMax = 2;
        // The upload's pace: about 1 MB a second.
        private const int ChunkSize = 16 << 10, ChunkDelayMs = 15;

        private class Photo {
            public string Path;
            public int Width, Height;
            public DateTime Uploaded;
            public bool Favorite;
            public readonly List<string> Tags = new List<string>();
            public readonly Dictionary<string, string> Comments = new Dictionary<string, string>();
            public readonly Dictionary<string, int[]> People = new Dictionary<string, int[]>();
        }

        private static readonly object sync = new object();
        private static readonly string[][] members = ReadMembers();
        private static readonly string store = Path.Combine(Path.GetTempPath(), "flickr-standin-" + Process.GetCurrentProcess().Id);
        private static readonly HashSet<string> frobs = new HashSet<string>(), tokens = new HashSet<string>();
        private static readonly Dictionary<string, Photo> photos = new Dictionary<string, Photo>();
        private static readonly Dictionary<string, List<string>> albums = new Dictionary<string, List<string>>();
        private static readonly List<KeyValuePair<DateTime, long>> uploads = new List<KeyValuePair<DateTime, long>>();
        private static readonly HashSet<int> uploading = new HashSet<int>(), aborted = new HashSet<int>();
        private static long lastId = 7215000000L;

        public string ApiToken { get; set; }

        private static string[][] ReadMembers() {
            using (StreamReader reader = new StreamReader(typeof(Flickr).Assembly.GetManifestResourceStream("members.txt"))) {
                return reader.ReadToEnd().Split('\n').Select(line => line.TrimEnd('\r'))
                    .Where(line => line.Length > 0 && !line.StartsWith("#")).Select(line => line.Split('\t')).ToArray();
            }
        }

        private static string Account => members[0][0];

        private static string NewId() => Interlocked.Increment(ref lastId).ToString();

        // A frob or a token: a new id with a random part.
        private static string NewKey() => NewId() + "-" + Guid.NewGuid().ToString("N").Substring(0, 16);

        private static string[] Member(string userId) =>
            members.FirstOrDefault(member => member[0] == userId) ?? throw new FlickrApiException("User not found");

        private static Photo Find(string photoId) =>
            photoId != null && photos.TryGetValue(photoId, out Photo photo) ? photo : throw new FlickrApiException("Photo not found");

        // A call made for the account: the caller holds sync.
        private void SignedIn() {
            if (string.IsNullOrEmpty(ApiToken)) {
                throw new FlickrApiException("User not logged in / Insufficient permissions");
            }
            if (!tokens.Contains(ApiToken)) {
                throw new FlickrApiException("Invalid auth token");
            }
        }

        public string AuthGetFrob() {
            lock (sync) {
                string frob = NewKey();
                frobs.Add(frob);
                return frob;
            }
        }

        /// <summary>
        /// The URL carries only the frob and perms, whereas FlickrNet's AuthCalcUrl also adds the
        /// api_key and an api_sig signature.
        /// </summary>
        public string AuthCalcUrl(string frob, AuthLevel authLevel) {
            return "https://www.flickr.com/services/auth/?frob=" + Uri.EscapeDataString(frob) + "&perms=" + authLevel.ToString().ToLowerInvariant();
        }

        public Auth AuthGetToken(string frob) {
            lock (sync) {
                // Any frob from AuthGetFrob is exchanged at once, whereas the service issues a
                // token only after the user has approved the frob in the browser.
                if (!frobs.Remove(frob)) {
                    throw new FlickrApiException("Invalid frob");
                }
                string token = NewKey();
                tokens.Add(token);
                return new Auth { Token = token, User = new FoundUser { UserId = Account } };
            }
        }

        public Auth AuthCheckToken(string token) {
            lock (sync) {
                if (!tokens.Contains(token)) {
                    throw new FlickrApiException("Invalid auth token");
                }
                // Every valid token maps to the first member here, unlike the service, which
                // returns the user who authorized that token.
                return new Auth { Token = token, User = new FoundUser { UserId = Account } };
            }
        }

        public Person PeopleGetInfo(string userId) {
            string[] member = Member(userId);
            string icon = member[3] != "0"
                ? string.Format("https://farm{0}.staticflickr.com/{1}/buddyicons/{2}.jpg", member[4], member[3], member[0])
                : "https://www.flickr.com/images/buddyicon.gif";
            return new Person { UserId = member[0], UserName = member[1], Location = member[2], BuddyIconUrl = new Uri(icon) };
        }

        public UserStatus PeopleGetUploadStatus() {
            lock (sync) {
                SignedIn();
                // These limits are fixed and IsPro is always false, whereas the service reports
                // the signed-in account's own status.
                DateTime now = DateTime.UtcNow;
                long used = uploads.Where(upload => upload.Key.Year == now.Year && upload.Key.Month == now.Month).Sum(upload => upload.Value);
                // The service takes photos only, so no video counts against the account.
                return new UserStatus { BandwidthMax = BandwidthMax, BandwidthUsed = used, FilesizeMax = FilesizeMax, UploadedVideo = 0, RemainingVideos = VideosMax, IsPro = false };
            }
        }

        /// <summary>
        /// description, tags and the three visibility flags are ignored and the title is not
        /// stored, unlike FlickrNet, which sends them with the upload.
        /// </summary>
        public string UploadPicture(string filename, string title, string description, string tags, bool isPublic, bool isFamily, bool isFriend) {
            lock (sync) {
                SignedIn();
            }
#pragma warning disable CS0618 // the id that abortRequest is given
            int threadId = AppDomain.GetCurrentThreadId();
#pragma warning restore CS0618
            MemoryStream received = new MemoryStream();
            using (FileStream file = File.OpenRead(filename)) {
                lock (sync) {
                    uploading.Add(threadId);
                }
                try {
                    byte[] chunk = new byte[ChunkSize];
                    int count;
                    while ((count = file.Read(chunk, 0, chunk.Length)) > 0) {
                        lock (sync) {
                            if (aborted.Contains(threadId)) {
                                throw new WebException("The request was aborted: The request was canceled.", WebExceptionStatus.RequestCanceled);
                            }
                        }
                        received.Write(chunk, 0, count);
                        Thread.Sleep(ChunkDelayMs);
                    }
                } finally {
                    lock (sync) {
                        uploading.Remove(threadId);
                        aborted.Remove(threadId);
                    }
                }
            }
            byte[] data = received.ToArray();
            string extension = ReadHeader(data, out int width, out int height) ?? throw new FlickrApiException("Filetype was not recognised");
            lock (sync) {
                string photoId = NewId();
                Directory.CreateDirectory(store);
                Photo photo = new Photo { Path = Path.Combine(store, photoId + extension), Width = width, Height = height, Uploaded = DateTime.UtcNow };
                File.WriteAllBytes(photo.Path, data);
                photos.Add(photoId, photo);
                uploads.Add(new KeyValuePair<DateTime, long>(photo.Uploaded, data.Length));
                return photoId;
            }
        }

        // The file's type and pixel size, from its header: JPEG, PNG or GIF, else null.
        private static string ReadHeader(byte[] data, out int width, out int height) {
            width = height = 0;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return ".png";
            }
            if (data.Length >= 10 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F' && data[3] == '8') {
                width = data[6] | data[7] << 8;
                height = data[8] | data[9] << 8;
                return ".gif";
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8) {
                // Walk the segments up to the frame header (SOF0 to SOF15, less DHT, JPG and DAC).
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + (data[i + 2] << 8 | data[i + 3])) {
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
                        height = data[i + 5] << 8 | data[i + 6];
                        width = data[i + 7] << 8 | data[i + 8];
                        return ".jpg";
                    }
                }
            }
            return null;
        }

        public void abortRequest(int threadId) {
            lock (sync) {
                if (uploading.Contains(threadId)) {
                    aborted.Add(threadId);
                }
            }
        }

        public Sizes PhotosGetSizes(string photoId) {
            lock (sync) {
                Photo photo = Find(photoId);
                string source = new Uri(photo.Path).AbsoluteUri;
                Sizes sizes = new Sizes();
                sizes.SizeCollection.Add(new Size { Label = "Square", Width = 75, Height = 75, Source = source });
                int longest = Math.Max(photo.Width, photo.Height);
                string[] labels = { "Thumbnail", "Small", "Medium", "Large" };
                int[] edges = { 100, 240, 500, 1024 };
                for (int i = 0; i < edges.Length && edges[i] < longest; i++) {
                    sizes.SizeCollection.Add(new Size {
                        Label = labels[i], Source = source,
                        Width = (int)Math.Round((double)photo.Width * edges[i] / longest),
                        Height = (int)Math.Round((double)photo.Height * edges[i] / longest)
                    });
                }
                sizes.SizeCollection.Add(new Size { Label = "Original", Width = photo.Width, Height = photo.Height, Source = source });
                return sizes;
            }
        }

        public PhotoInfo PhotosGetInfo(string photoId) {
            lock (sync) {
                Photo photo = Find(photoId);
                // Only the upload date, favourite flag and tags are filled in, while FlickrNet's
                // PhotoInfo also carries the title, the owner and more.
                return new PhotoInfo {
                    DateUploaded = photo.Uploaded, IsFavorite = photo.Favorite,
                    Tags = photo.Tags.Select(tag => new PhotoInfoTag { Raw = tag }).ToList()
                };
            }
        }

        public void PhotosDelete(string photoId) {
            lock (sync) {
                SignedIn();
                Photo photo = Find(photoId);
                photos.Remove(photoId);
                File.Delete(photo.Path);
                foreach (List<string> album in albums.Values) {
                    album.Remove(photoId);
                }
            }
        }

        public Photoset PhotosetsCreate(string title, string primaryPhotoId) {
            lock (sync) {
                SignedIn();
                Find(primaryPhotoId);
                string photosetId = NewId();
                albums.Add(photosetId, new List<string> { primaryPhotoId });
                return new Photoset { PhotosetId = photosetId, Url = "https://www.flickr.com/photos/" + Account + "/sets/" + photosetId + "/" };
            }
        }

        public void PhotosetsAddPhoto(string photosetId, string photoId) {
            lock (sync) {
                SignedIn();
                if (photosetId == null || !albums.TryGetValue(photosetId, out List<string> album)) {
                    throw new FlickrApiException("Photoset not found");
                }
                Find(photoId);
                if (album.Contains(photoId)) {
                    throw new FlickrApiException("Photo already in set");
                }
                album.Add(photoId);
            }
        }

        public bool FavoritesAdd(string photoId) {
            lock (sync) {
                SignedIn();
                Photo photo = Find(photoId);
                if (photo.Favorite) {
                    throw new FlickrApiException("Photo is already in favorites");
                }
                return photo.Favorite = true;
            }
        }

        public bool FavoritesRemove(string photoId) {
            lock (sync) {
                SignedIn();
                Photo photo = Find(photoId);
                if (!photo.Favorite) {
                    throw new FlickrApiException("Photo is not in favorites");
                }
                photo.Favorite = false;
                return true;
            }
        }

        public string PhotosCommentsAddComment(string photoId, string commentText) {
            lock (sync) {
                SignedIn();
                Photo photo = Find(photoId);
                string commentId = photoId + "-" + NewId();
                photo.Comments.Add(commentId, commentText);
                return commentId;
            }
        }

        public void PhotosCommentsDeleteComment(string commentId) {
            lock (sync) {
                SignedIn();
                Photo photo = photos.Values.FirstOrDefault(p => p.Comments.ContainsKey(commentId)) ?? throw new FlickrApiException("Comment not found");
                photo.Comments.Remove(commentId);
            }
        }

        public void PhotosAddTags(string photoId, string[] tags) {
            lock (sync) {
                SignedIn();
                Photo photo = Find(photoId);
                foreach (string tag in tags) {
                    if (!photo.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase)) {
                        photo.Tags.Add(tag);
                    }
                }
            }
        }

        public void PhotosAddPeoples(string photoId, string userId, int x, int y, int width, int height) {
            lock (sync) {
                SignedIn();
                Photo photo = Find(photoId);
                photo.People[Member(userId)[0]] = new[] { x, y, width, height };
            }
        }

        public string PhotosGetPeoples(string photoId) {
            lock (sync) {
                Photo photo = Find(photoId);
                return new XElement("rsp", new XAttribute("stat", "ok"),
                    new XElement("people", new XAttribute("total", photo.People.Count),
                        new XAttribute("photo_width", photo.Width), new XAttribute("photo_height", photo.Height),
                        photo.People.Select(person => new XElement("person", new XAttribute("nsid", person.Key),
                            new XAttribute("username", Member(person.Key)[1]),
                            new XAttribute("x", person.Value[0]), new XAttribute("y", person.Value[1]),
                            new XAttribute("w", person.Value[2]), new XAttribute("h", person.Value[3])))))
                    .ToString(SaveOptions.DisableFormatting);
            }
        }
    }
}
