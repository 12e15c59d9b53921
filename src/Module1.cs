/*
 * Bridges a native, C-style caller to the FlickrNet client. FK-prefixed entry points take an
 * opaque handle to a flickrEngine block, clear its stored exception, and forward to a worker. The
 * worker reads the GCHandle-wrapped FlickrNet.Flickr from a fixed pointer slot of that block,
 * turns null-terminated UTF-16 arguments into managed strings and calls the library. Results go
 * back as native strings, zeroed structs or byte buffers allocated through the imported C runtime
 * allocators, and the caller frees them through the matching Release or FK release function. Most
 * workers catch their own failures, send the exception text to the debugger output, record the
 * base message with SetException and return false or null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;

internal partial class Module1 {
    /// <summary>
    /// Byte offsets of pointer-sized slots inside a flickrEngine block, where slot n sits n
    /// pointers in: slot 15 is byte 60 in a 32-bit process and byte 120 in a 64-bit one. As read
    /// and written below, slot 15 holds the Flickr client's GCHandle, slot 16 the frob, slot 17 the
    /// user id and slot 19 the token.
    /// </summary>
    private static readonly int EngineFlickrHandleOffset = 15 * IntPtr.Size;
    private static readonly int EngineFrobOffset = 16 * IntPtr.Size;
    private static readonly int EngineUserIdOffset = 17 * IntPtr.Size;
    private static readonly int EngineTokenOffset = 19 * IntPtr.Size;
    private static readonly int EngineExceptionOffset = 20 * IntPtr.Size;
    private static readonly int EngineExceptionTraceOffset = 21 * IntPtr.Size;

    [DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);

    [DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* block);

    /// <summary>
    /// Frees buffers obtained from NewArray, such as the UTF-16 copies made by String2wstr and the
    /// thumbnail bytes from DownloadThumbnail.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "??_V@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeleteArray(void* block);

    /// <summary>
    /// The C runtime wcscpy copies through the terminating zero with no length limit, so every
    /// destination passed to it must already be large enough for the source text.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "wcscpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ushort* wcscpy(ushort* destination, ushort* source);

    [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentThreadId();

    /// <summary>
    /// Sends text to an attached debugger; it is the only sink OutputDebugException uses, so with
    /// no debugger attached the logged text is not seen.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "OutputDebugStringW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void OutputDebugStringW(ushort* text);

    /// <summary>
    /// _wtoi and _wtof parse a leading number from a wide string and yield 0 when there is none;
    /// String2INT32 and String2Float rely on this so that an empty attribute becomes 0.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "_wtoi", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _wtoi(ushort* text);

    [DllImport("msvcrt.dll", EntryPoint = "_wtof", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe double _wtof(ushort* text);

    /// <summary>
    /// Array-form allocator whose buffers must go back through DeleteArray, not delete.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "??_U@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* NewArray(uint size);

    /// <summary>
    /// Zeroes freshly allocated struct blocks so every pointer slot starts null and a partly filled
    /// block can be released slot by slot.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "memset", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memset(void* destination, int value, uint count);

    [DllImport("kernel32.dll", EntryPoint = "LeaveCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

    [DllImport("kernel32.dll", EntryPoint = "EnterCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

    [DllImport("kernel32.dll", EntryPoint = "DeleteCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

    /// <summary>
    /// Win32 critical-section calls behind the CSocialCritSec wrappers: Initialize must run before
    /// any Enter or Leave, and Delete only once no thread holds or waits on the section.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "InitializeCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

    /// <summary>
    /// Treats the CSocialCritSec as a bare _RTL_CRITICAL_SECTION at its start and initializes it in
    /// place, returning the same pointer so the call reads like a constructor.
    /// </summary>
    internal static unsafe CSocialCritSec* InitSocialCritSec(CSocialCritSec* critSec) {
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)critSec);
        return critSec;
    }

    /// <summary>
    /// Releases the section's resources; the struct must be initialized again before it is entered
    /// after this.
    /// </summary>
    internal static unsafe void DeleteSocialCritSec(CSocialCritSec* critSec) {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)critSec);
    }

    internal static unsafe void EnterSocialCritSec(CSocialCritSec* critSec) {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)critSec);
    }

    /// <summary>
    /// Must be called by the thread that entered, once per Enter, because a critical section counts
    /// recursive entries by its owning thread.
    /// </summary>
    internal static unsafe void LeaveSocialCritSec(CSocialCritSec* critSec) {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)critSec);
    }

    /// <summary>
    /// Scoped lock: the lock pointer is stored in the first slot of the CSocialAutoLock and then
    /// entered. ReleaseSocialAutoLock reads that same slot to leave, so each Init must be paired
    /// with exactly one Release on the same thread.
    /// </summary>
    internal static unsafe CSocialAutoLock* InitSocialAutoLock(CSocialAutoLock* autoLock, CSocialCritSec* plock) {
        *(CSocialCritSec**)autoLock = plock;
        EnterSocialCritSec(*(CSocialCritSec**)autoLock);
        return autoLock;
    }

    internal static unsafe void ReleaseSocialAutoLock(CSocialAutoLock* autoLock) {
        LeaveSocialCritSec(*(CSocialCritSec**)autoLock);
    }

    /// <summary>
    /// Copies a managed string into a new native UTF-16 buffer with a trailing zero, which the
    /// caller frees with DeleteArray; null input gives null and allocates nothing. The request is
    /// (Length + 1) characters at two bytes each, so "abc" asks for 8 bytes; the else branch clamps
    /// to uint.MaxValue instead of letting the doubled count wrap.
    /// </summary>
    internal static unsafe ushort* String2wstr(string strSrc) {
        if (strSrc == null) {
            return null;
        }
        uint length = (uint)(strSrc.Length + 1);
        uint byteCount;
        if (length <= int.MaxValue) {
            byteCount = length * 2u;
        } else {
            byteCount = uint.MaxValue;
        }
        ushort* buffer = (ushort*)NewArray(byteCount);
        int i;
        for (i = 0; i < strSrc.Length; i++) {
            // Each char is one UTF-16 code unit, so a surrogate pair is copied as two units
            // without change.
            buffer[i] = strSrc[i];
        }
        buffer[i] = 0;
        return buffer;
    }

    /// <summary>
    /// Parses through a temporary native copy that is freed before returning; null input returns 0
    /// without allocating, and _wtof's double is narrowed to float.
    /// </summary>
    internal static unsafe float String2Float(string strSrc) {
        float value = 0f;
        ushort* text = String2wstr(strSrc);
        if (text != null) {
            value = (float)_wtof(text);
            DeleteArray(text);
        }
        return value;
    }

    /// <summary>
    /// Same path as String2Float but with _wtoi, so "42" gives 42 and "" gives 0.
    /// </summary>
    internal static unsafe int String2INT32(string strSrc) {
        int value = 0;
        ushort* text = String2wstr(strSrc);
        if (text != null) {
            value = _wtoi(text);
            DeleteArray(text);
        }
        return value;
    }

    /// <summary>
    /// Loads xml into a fresh document and namespace manager, handed back through the ref
    /// parameters so the caller can run more "ns:"-prefixed queries on the nodes it gets. Returns
    /// the root element's direct children named nodeName.
    /// </summary>
    internal static XmlNodeList GetDataListFromXml(ref XmlDocument doc, ref XmlNamespaceManager nsmgr, string xml, string nodeName) {
        doc = new XmlDocument();
        // A null resolver stops the document from fetching external DTDs or entities while it
        // loads.
        doc.XmlResolver = null;
        doc.LoadXml(xml);
        XmlNode root = doc.DocumentElement;
        nsmgr = new XmlNamespaceManager(doc.NameTable);
        // Binding "ns" to the root's own namespace URI lets prefixed XPath match elements that sit
        // in a default namespace, which unprefixed names in XPath 1.0 would not match.
        nsmgr.AddNamespace("ns", root.NamespaceURI);
        return root.SelectNodes(string.Format("ns:{0}", nodeName), nsmgr);
    }

    /// <summary>
    /// Returns the inner text of node's child element paramStr in the "ns" namespace. A missing
    /// child gives "", and so does any query error, which is first sent to the debugger.
    /// </summary>
    internal static string DeserializeData(XmlNode node, XmlNamespaceManager nsmgr, string paramStr) {
        string value = "";
        try {
            string path = string.Format("ns:{0}", paramStr);
            XmlNode child = node.SelectSingleNode(path, nsmgr);
            if (child != null) {
                value = child.InnerText;
            }
        } catch (Exception ex) {
            OutputDebugException(ex);
        }
        return value;
    }

    /// <summary>
    /// Writes the full exception text, stack trace included, to the debugger output through a
    /// temporary native copy that is freed right after.
    /// </summary>
    private static unsafe void OutputDebugException(Exception ex) {
        ushort* text = String2wstr(ex.ToString());
        if (text != null) {
            OutputDebugStringW(text);
            DeleteArray(text);
        }
    }

    /// <summary>
    /// Returns the native token pointer stored in slot 19 as-is, not a copy;
    /// InitSessionAfterAuthorized is where the shown code fills that slot.
    /// </summary>
    internal static unsafe ushort* GetTokenPointer(flickrEngine* engine) {
        return *(ushort**)((byte*)engine + EngineTokenOffset);
    }

    /// <summary>
    /// Returns the Source URL of the last size whose label contains "small" in any letter case. It
    /// returns "" when flickr or photoid is null, when no label matches, or on failure. With labels
    /// "Square", "Small" and "Small 320", the loop keeps "Small 320" because each later match
    /// replaces the earlier one. Errors are recorded on CurrentEngine, since no engine is passed
    /// in.
    /// </summary>
    internal static unsafe string GetBestThumbUrl(FlickrNet.Flickr flickr, string photoid) {
        string url = string.Empty;
        if (flickr == null || photoid == null) {
            return url;
        }
        try {
            FlickrNet.Sizes sizes = flickr.PhotosGetSizes(photoid);
            FlickrNet.Size small = null;
            foreach (FlickrNet.Size size in sizes.SizeCollection) {
                if (size.Label.ToLower().Contains("small")) {
                    small = size;
                }
            }
            if (small != null) {
                url = small.Source;
            }
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            url = string.Empty;
        }
        return url;
    }

    internal static bool IsPhotoIdBlocked(string photoId) {
        return true;
    }

    /// <summary>
    /// Completes login by taking the Flickr client from slot 15 and exchanging the frob string in
    /// slot 16 for a token. It then stores native copies of the token in slot 19 and the user id in
    /// slot 17. If the exchange throws, no slot is written and false is returned.
    /// </summary>
    internal static unsafe bool InitSessionAfterAuthorized(flickrEngine* engine) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            FlickrNet.Auth auth = flickr.AuthGetToken(new string(*(char**)((byte*)engine + EngineFrobOffset)));
            // Setting ApiToken on the shared client means every later worker that fetches this
            // handle calls the service as the authorized user.
            flickr.ApiToken = auth.Token;
            *(ushort**)((byte*)engine + EngineTokenOffset) = String2wstr(auth.Token);
            *(ushort**)((byte*)engine + EngineUserIdOffset) = String2wstr(auth.User.UserId);
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Copies the upload quota into the caller's FKUploadLimit at fixed byte offsets. Bandwidth
    /// maximum and used go at 16 and 24, the maximum file size at 32, and uploaded and remaining
    /// videos at 40 and 48, all as 64-bit values. The pro flag is one byte at 56, and bytes 0 to 15
    /// are not touched.
    /// </summary>
    internal static unsafe bool GetUploadStatus(flickrEngine* engine, FKUploadLimit* pStatus) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            // Every field is written only after this request returns, so a request that throws
            // leaves the struct as the caller passed it.
            FlickrNet.UserStatus status = flickr.PeopleGetUploadStatus();
            *(long*)((byte*)pStatus + 16) = status.BandwidthMax;
            *(long*)((byte*)pStatus + 24) = status.BandwidthUsed;
            *(long*)((byte*)pStatus + 32) = status.FilesizeMax;
            *(long*)((byte*)pStatus + 40) = status.UploadedVideo;
            *(long*)((byte*)pStatus + 48) = status.RemainingVideos;
            *(bool*)((byte*)pStatus + 56) = status.IsPro;
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Builds the contact for userId in a zeroed block of six pointer slots: user id in slot 0,
    /// user name in 1, buddy icon URL in 2 and location in 5, with slots 3 and 4 left null. On
    /// failure the partly filled block is released and null is returned. Otherwise the caller owns
    /// the block and frees it with FKReleaseContact.
    /// </summary>
    internal static unsafe FKContact* GetContact(flickrEngine* engine, ushort* userId) {
        FKContact* contact = (FKContact*)@new((uint)(6 * IntPtr.Size));
        // Zeroing first lets ReleaseContact in the catch skip slots that were never filled.
        memset(contact, 0, (uint)(6 * IntPtr.Size));
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            // A null Location leaves slot 5 null through String2wstr, while a null BuddyIconUrl
            // throws when AbsoluteUri is read and takes the failure path.
            FlickrNet.Person person = flickr.PeopleGetInfo(new string((char*)userId));
            *(ushort**)((byte*)contact + 2 * IntPtr.Size) = String2wstr(person.BuddyIconUrl.AbsoluteUri);
            *(ushort**)((byte*)contact + 5 * IntPtr.Size) = String2wstr(person.Location);
            *(ushort**)((byte*)contact + 1 * IntPtr.Size) = String2wstr(person.UserName);
            *(ushort**)contact = String2wstr(person.UserId);
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            ReleaseContact(contact);
            contact = null;
        }
        return contact;
    }

    /// <summary>
    /// Frees the GCHandle in slot 15 and nulls the slot, so a second call does nothing and
    /// GetFlickrFromHandle returns null for this engine afterwards.
    /// </summary>
    internal static unsafe void ReleaseSessionHandle(flickrEngine* engine) {
        void** handle = (void**)((byte*)engine + EngineFlickrHandleOffset);
        if (*handle != null) {
            GCHandle.FromIntPtr(new IntPtr(*handle)).Free();
            *handle = null;
        }
    }

    /// <summary>
    /// Reads every size of the photo, then fills three outputs. Width, height and pszURL describe
    /// the main image, pszThumbURL a small preview and pszLargeThumbURL a larger one. A null photo
    /// id returns false with nothing written, and a caught error returns false with the outputs
    /// possibly unwritten.
    /// </summary>
    internal static unsafe bool GetPhotoSizeAndUrls(flickrEngine* engine, ushort* pszPhotoID, int* width, int* height, ushort* pszThumbURL, ushort* pszLargeThumbURL, ushort* pszURL) {
        if (pszPhotoID == null) {
            return false;
        }
        FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
        ushort* url = null;
        ushort* largeThumbUrl = null;
        ushort* thumbUrl = null;
        try {
            FlickrNet.Sizes sizes = flickr.PhotosGetSizes(new string((char*)pszPhotoID));
            FlickrNet.Size thumbnail = null;
            FlickrNet.Size small = null;
            FlickrNet.Size medium = null;
            FlickrNet.Size large = null;
            FlickrNet.Size original = null;
            // Labels are tested by substring in the order Thumbnail, Small, Medium, Large,
            // Original, so a label containing several words is filed under the first one it
            // matches; within a bucket the last matching size wins.
            foreach (FlickrNet.Size size in sizes.SizeCollection) {
                if (size.Label.Contains("Thumbnail")) {
                    thumbnail = size;
                } else if (size.Label.Contains("Small")) {
                    small = size;
                } else if (size.Label.Contains("Medium")) {
                    medium = size;
                } else if (size.Label.Contains("Large")) {
                    large = size;
                } else if (size.Label.Contains("Original")) {
                    original = size;
                }
            }

            // Original is chosen only when it was found and IsPhotoIdBlocked reports the id as not
            // blocked; otherwise the first found of large, medium, small and thumbnail is used.
            FlickrNet.Size photoSize;
            if (original != null && !IsPhotoIdBlocked(new string((char*)pszPhotoID))) {
                photoSize = original;
            } else {
                photoSize = large ?? medium ?? small ?? thumbnail;
            }
            // When no size was found at all, width and height become 0 and pszURL is later set to
            // an empty string.
            if (photoSize != null) {
                *width = photoSize.Width;
                *height = photoSize.Height;
                url = String2wstr(photoSize.Source);
            } else {
                *height = 0;
                *width = 0;
                url = null;
            }

            // The preview prefers small and the larger preview prefers medium, each falling back
            // through the listed order. With only Thumbnail, Small and Medium found, pszThumbURL
            // gets Small, pszLargeThumbURL gets Medium and the main URL is Medium.
            FlickrNet.Size thumbSize = small ?? thumbnail ?? medium ?? large ?? original;
            thumbUrl = thumbSize != null ? String2wstr(thumbSize.Source) : null;

            FlickrNet.Size largeThumbSize = medium ?? small ?? large ?? original ?? thumbnail;
            largeThumbUrl = largeThumbSize != null ? String2wstr(largeThumbSize.Source) : null;

            // Each temporary copy is freed right after it is copied into the caller's buffer, and
            // a missing URL writes an empty string so the buffer holds no earlier text.
            if (thumbUrl != null) {
                wcscpy(pszThumbURL, thumbUrl);
                DeleteArray(thumbUrl);
                thumbUrl = null;
            } else {
                *pszThumbURL = 0;
            }
            if (largeThumbUrl != null) {
                wcscpy(pszLargeThumbURL, largeThumbUrl);
                DeleteArray(largeThumbUrl);
                largeThumbUrl = null;
            } else {
                *pszLargeThumbURL = 0;
            }
            if (url != null) {
                wcscpy(pszURL, url);
                DeleteArray(url);
                url = null;
            } else {
                *pszURL = 0;
            }
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates a photoset with the given title and primary photo and returns it in a zeroed
    /// six-slot block, with the photoset id in slot 0 and its URL in slot 4. On failure the block
    /// is freed and null is returned; on success the caller frees it with FKReleaseAlbum.
    /// </summary>
    internal static unsafe flickrAlbum* CreateAlbum(flickrEngine* engine, ushort* szTitle, ushort* primaryPhotoID) {
        flickrAlbum* album = (flickrAlbum*)@new((uint)(6 * IntPtr.Size));
        memset(album, 0, (uint)(6 * IntPtr.Size));
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            FlickrNet.Photoset photoset = flickr.PhotosetsCreate(new string((char*)szTitle), new string((char*)primaryPhotoID));
            *(ushort**)album = String2wstr(photoset.PhotosetId);
            *(ushort**)((byte*)album + 4 * IntPtr.Size) = String2wstr(photoset.Url);
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            ReleaseAlbum(album);
            album = null;
        }
        return album;
    }

    /// <summary>
    /// Writes the dimensions of the size labelled exactly "Large", matched case-sensitively. With
    /// no such size the outputs stay unchanged and the result is still true, and with several the
    /// last one wins.
    /// </summary>
    internal static unsafe bool GetLargeSize(flickrEngine* engine, int* width, int* height, ushort* photoId) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            FlickrNet.Sizes sizes = flickr.PhotosGetSizes(new string((char*)photoId));
            foreach (FlickrNet.Size size in sizes.SizeCollection) {
                if (size.Label == "Large") {
                    *width = size.Width;
                    *height = size.Height;
                }
            }
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Returns the library's own result, so a request that completes but reports failure gives
    /// false without recording an exception.
    /// </summary>
    internal static unsafe bool RemoveFromFavorites(flickrEngine* engine, ushort* photoID) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            result = flickr.FavoritesRemove(new string((char*)photoID));
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    internal static unsafe bool AddToFavorites(flickrEngine* engine, ushort* photoID) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            result = flickr.FavoritesAdd(new string((char*)photoID));
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Returns true whenever the library call does not throw; nothing about the new comment is
    /// passed back.
    /// </summary>
    internal static unsafe bool AddCommentToPhoto(flickrEngine* engine, ushort* photoId, ushort* commentText) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            flickr.PhotosCommentsAddComment(new string((char*)photoId), new string((char*)commentText));
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    internal static unsafe bool DeletePhotoComment(flickrEngine* engine, ushort* commentId) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            flickr.PhotosCommentsDeleteComment(new string((char*)commentId));
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Downloads the URL through the configured proxy and returns the bytes in a NewArray buffer
    /// that the caller frees with FKReleaseThumbnail; *size receives the byte count. Size is set to
    /// 0 before anything else, so every failure returns null with size 0.
    /// </summary>
    internal static unsafe byte* DownloadThumbnail(flickrEngine* engine, ushort* szUrl, int* size) {
        byte* buffer = null;
        *size = 0;
        try {
            System.Net.WebClient client = new System.Net.WebClient();
            ProxySetting.ProxySettings.ApplyProxy(client);
            byte[] data = client.DownloadData(new string((char*)szUrl));
            // An empty response still makes a zero-byte allocation, which is returned with size 0.
            buffer = (byte*)NewArray((uint)data.Length);
            int count;
            for (count = 0; count < data.Length; count++) {
                buffer[count] = data[count];
            }
            *size = count;
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            if (buffer != null) {
                DeleteArray(buffer);
            }
            buffer = null;
        }
        return buffer;
    }

    /// <summary>
    /// Saves the URL's content directly to localPath through the same proxy setup, creating or
    /// overwriting that file.
    /// </summary>
    internal static unsafe bool DownloadFile(flickrEngine* engine, ushort* url, ushort* localPath) {
        bool result = true;
        try {
            System.Net.WebClient client = new System.Net.WebClient();
            ProxySetting.ProxySettings.ApplyProxy(client);
            client.DownloadFile(new string((char*)url), new string((char*)localPath));
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Tags userId on the photo at the rectangle given by x, y, width and height, passed to the
    /// library unchanged.
    /// </summary>
    internal static unsafe bool AddPeopleTag(flickrEngine* engine, ushort* photoId, ushort* userId, int person_x, int person_y, int person_w, int person_h) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            flickr.PhotosAddPeoples(new string((char*)photoId), new string((char*)userId), person_x, person_y, person_w, person_h);
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Gathers count null-terminated tag strings from strTags and adds them to the photo in one
    /// request. A count of 0 returns false before any request. A negative count makes the array
    /// allocation throw OverflowException, which is caught and gives false.
    /// </summary>
    internal static unsafe bool AddTags(flickrEngine* engine, ushort* photoId, ushort** strTags, int count) {
        bool result = true;
        try {
            if (count == 0) {
                return false;
            }
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            string[] tags = new string[count];
            for (int i = 0; i < count; i++) {
                tags[i] = new string((char*)strTags[i]);
            }
            flickr.PhotosAddTags(new string((char*)photoId), tags);
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Adds the photo to the photoset, returning straight from the catch instead of through a
    /// result variable, with the same outcome as the other workers.
    /// </summary>
    internal static unsafe bool AddPhotoToAlbum(flickrEngine* engine, ushort* szAlbumID, ushort* photoID) {
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            flickr.PhotosetsAddPhoto(new string((char*)szAlbumID), new string((char*)photoID));
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Uploads the local file under the given title and copies the returned photo id into
    /// szPhotoID, which must be large enough to hold it.
    /// </summary>
    internal static unsafe bool UploadPhoto(flickrEngine* engine, ushort* szLocalPath, ushort* szTitle, ushort* szPhotoID) {
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            string photoId = flickr.UploadPicture(new string((char*)szLocalPath), new string((char*)szTitle), null, null, true, false, false);
            ushort* photoIdText = String2wstr(photoId);
            wcscpy(szPhotoID, photoIdText);
            if (photoIdText != null) {
                DeleteArray(photoIdText);
            }
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            return false;
        }
        return true;
    }

    internal static unsafe bool CheckUploadSucceeded(flickrEngine* engine, ushort* szLocalPath, ushort* szTitle, ushort* szPhotoID) {
        return true;
    }

    /// <summary>
    /// Asks the client to abort the request tied to threadId; errors are only logged and recorded,
    /// since there is no result to return.
    /// </summary>
    internal static unsafe void CancelRequest(flickrEngine* engine, int threadId) {
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            flickr.abortRequest(threadId);
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
        }
    }

    /// <summary>
    /// Fetches the people-tag XML for the photo and builds a native array of flickrPeopleTag
    /// records, one per person element, returned through ppTags with its length in count. Each
    /// record is 24 bytes plus a pointer. The x and y floats sit at 0 and 4, photo width and height
    /// at 8 and 12, tag width and height at 16 and 20, and the user name pointer at 24.
    /// </summary>
    internal static unsafe bool GetPeopleTags(flickrEngine* engine, ushort* photoId, flickrPeopleTag** ppTags, int* count) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            string response = flickr.PhotosGetPeoples(new string((char*)photoId));
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(response);
            XmlNode root = doc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("ns", root.NamespaceURI);
            // These are absolute paths from the document root, so both rsp and people must be in
            // the root's namespace to match.
            XmlNodeList persons = root.SelectNodes("/ns:rsp/ns:people/ns:person", nsmgr);
            XmlElement people = (XmlElement)root.SelectSingleNode("/ns:rsp/ns:people", nsmgr);
            int photoWidth = Convert.ToInt32(people.GetAttribute("photo_width"));
            // A missing photo_width or photo_height attribute reads as an empty string, which
            // Convert.ToInt32 rejects with FormatException, so the call fails before count is
            // written.
            int photoHeight = Convert.ToInt32(people.GetAttribute("photo_height"));
            *count = persons.Count;
            // With no persons, count becomes 0 and *ppTags keeps whatever value the caller put
            // there.
            if (persons.Count > 0) {
                uint tagCount = (uint)persons.Count;
                uint byteCount;
                // A record is 28 bytes in a 32-bit process and 32 in a 64-bit one, so three
                // persons on 64-bit ask for 96 bytes. The division test clamps the request to
                // uint.MaxValue instead of letting the product wrap.
                if (tagCount <= uint.MaxValue / (uint)(24 + IntPtr.Size)) {
                    byteCount = tagCount * (uint)(24 + IntPtr.Size);
                } else {
                    byteCount = uint.MaxValue;
                }
                *ppTags = (flickrPeopleTag*)NewArray(byteCount);
                memset(*ppTags, 0, (uint)(persons.Count * (24 + IntPtr.Size)));
                for (int i = 0; i < persons.Count; i++) {
                    XmlElement person = (XmlElement)persons[i];
                    string userName = person.GetAttribute("username");
                    string height = person.GetAttribute("h");
                    string width = person.GetAttribute("w");
                    string x = person.GetAttribute("x");
                    string y = person.GetAttribute("y");
                    // A missing x, y, w or h attribute is an empty string that parses to 0. Each
                    // user name copy belongs to the array and must be freed along with it.
                    byte* tag = (byte*)*ppTags + i * (24 + IntPtr.Size);
                    *(float*)tag = String2Float(x);
                    *(float*)(tag + 4) = String2Float(y);
                    *(int*)(tag + 16) = String2INT32(width);
                    *(int*)(tag + 20) = String2INT32(height);
                    *(int*)(tag + 8) = photoWidth;
                    *(int*)(tag + 12) = photoHeight;
                    *(ushort**)(tag + 24) = String2wstr(userName);
                }
            }
        } catch (Exception ex) {
            // A failure inside the loop still returns false after count and *ppTags were already
            // set.
            result = false;
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
        }
        return result;
    }

    /// <summary>
    /// Every FK entry point that takes a handle treats it as a flickrEngine. Most of them clear the
    /// stored exception first, so FKGetException after a call reports only that call's failure.
    /// </summary>
    internal static unsafe bool FKInitSession(void* hFlickr, ushort* authToken) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return InitSession(engine, authToken);
    }

    internal static unsafe flickrAlbum* FKCreateAlbum(void* hFlickr, ushort* szTitle, ushort* primaryPhotoID) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return CreateAlbum(engine, szTitle, primaryPhotoID);
    }

    internal static unsafe bool FKAddPhotoToAlbum(void* hFlickr, ushort* albumID, ushort* photoID) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return AddPhotoToAlbum(engine, albumID, photoID);
    }

    internal static unsafe bool FKUploadPhoto(void* hFlickr, ushort* szLocalPath, ushort* szTitle, ushort* photoID) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return UploadPhoto(engine, szLocalPath, szTitle, photoID);
    }

    internal static unsafe byte* FKDownloadThumbnail(void* hFlickr, ushort* szUrl, int* size) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return DownloadThumbnail(engine, szUrl, size);
    }

    internal static unsafe bool FKDeletePhoto(void* hFlickr, ushort* lpszPhotoID) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return DeletePhoto(engine, lpszPhotoID);
    }

    internal static unsafe int FKCalUrl(void* hFlickr, ushort* url) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return CalcUrl(engine, url);
    }

    internal static unsafe bool FKInitSessionAfterAuthorized(void* hFlickr) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return InitSessionAfterAuthorized(engine);
    }

    /// <summary>
    /// Unlike the other handle wrappers, this one returns null for a null handle before touching
    /// the engine.
    /// </summary>
    internal static unsafe FKContact* FKGetOwner(void* hFlickr, bool bForce) {
        if (hFlickr == null) {
            return null;
        }
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return GetOwner(engine, bForce);
    }

    internal static unsafe bool FKGetPhotoSizeAndURL(void* hFlickr, int* width, int* height, ushort* pszThumbURL, ushort* pszLargeThumbURL, ushort* pszURL, ushort* szPhotoID) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return GetPhotoSizeAndUrls(engine, szPhotoID, width, height, pszThumbURL, pszLargeThumbURL, pszURL);
    }

    internal static unsafe bool FKGetPhotoUploadTimeAndFavourite(void* hFlickr, long* timeUpload, bool* bIsFavourite, ushort* szPhotoID) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return GetPhotoUploadTimeAndFavourite(engine, timeUpload, bIsFavourite, szPhotoID);
    }

    /// <summary>
    /// Returns the engine's stored token pointer directly rather than a copy.
    /// </summary>
    internal static unsafe ushort* FKToken(void* hFlickr) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return GetTokenPointer(engine);
    }

    internal static unsafe bool FKGetUploadLimit(void* hFlickr, FKUploadLimit* status) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return GetUploadStatus(engine, status);
    }

    internal static unsafe bool FKAddCommentToPhoto(void* hFlickr, ushort* photoID, ushort* commentText) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return AddCommentToPhoto(engine, photoID, commentText);
    }

    internal static unsafe bool FKAddPhotoToFavorite(void* hFlickr, ushort* photoID) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return AddToFavorites(engine, photoID);
    }

    internal static unsafe bool FKRemovePhotoFromFav(void* hFlickr, ushort* photoID) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return RemoveFromFavorites(engine, photoID);
    }

    internal static unsafe void FKReleaseAlbum(flickrAlbum* album) {
        ReleaseAlbum(album);
    }

    internal static unsafe void FKReleaseContact(FKContact* contact) {
        ReleaseContact(contact);
    }

    /// <summary>
    /// Thumbnail buffers come from NewArray in DownloadThumbnail, so they go back through
    /// DeleteArray; a null buffer is ignored.
    /// </summary>
    internal static unsafe void FKReleaseThumbnail(byte* pThumbBuf) {
        if (pThumbBuf != null) {
            DeleteArray(pThumbBuf);
        }
    }

    internal static unsafe FKContact* FKGetContact(void* hFlickr, ushort* userId) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return GetContact(engine, userId);
    }

    /// <summary>
    /// The exception-trace and get wrappers skip the clearing step, so they work on the state left
    /// by the previous call.
    /// </summary>
    internal static unsafe void FKOpenExceptionTrace(void* hFlickr) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        OpenExceptionTrace(engine);
    }

    internal static unsafe void FKCloseExceptionTrace(void* hFlickr) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        CloseExceptionTrace(engine);
    }

    internal static unsafe ushort* FKGetException(void* hFlickr) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        return GetException(engine);
    }

    internal static void FKClearCookie() {
        ClearCookie();
    }

    internal static unsafe void FKCancelRequest(void* hFlickr, int threadId) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        CancelRequest(engine, threadId);
    }

    internal static unsafe bool FKAddPeopleTag(void* hFlickr, ushort* photoId, ushort* userId, int person_x, int person_y, int person_w, int person_h) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return AddPeopleTag(engine, photoId, userId, person_x, person_y, person_w, person_h);
    }

    internal static unsafe bool FKAddTags(void* hFlickr, ushort* photoId, ushort** strTags, int count) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return AddTags(engine, photoId, strTags, count);
    }

    internal static unsafe bool FKPeopleTags(void* hFlickr, ushort* photoId, flickrPeopleTag** ppTags, int* count) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return GetPeopleTags(engine, photoId, ppTags, count);
    }

    internal static unsafe bool FKTags(void* hFlickr, ushort* photoId, ushort*** ppKeywordTags, int* count) {
        flickrEngine* engine = (flickrEngine*)hFlickr;
        SetException(engine, null);
        return GetTags(engine, photoId, ppKeywordTags, count);
    }

    /// <summary>
    /// Turns the pointer stored in slot 15 back into its GCHandle and returns the target client, or
    /// null for a null pointer. Workers that then call methods on a null client throw
    /// NullReferenceException inside their own try blocks.
    /// </summary>
    internal static unsafe FlickrNet.Flickr GetFlickrFromHandle(void* pHandle) {
        FlickrNet.Flickr flickr = null;
        if (pHandle != null) {
            GCHandle handle = GCHandle.FromIntPtr(new IntPtr(pHandle));
            flickr = (FlickrNet.Flickr)handle.Target;
        }
        return flickr;
    }

    /// <summary>
    /// Frees the pointer stored at the given byte offset of owner and always nulls the slot, so a
    /// slot that is null or already released is skipped on a later call.
    /// </summary>
    private static unsafe void DeleteMember(void* owner, int offset) {
        void** member = (void**)((byte*)owner + offset);
        if (*member != null) {
            delete(*member);
        }
        *member = null;
    }

    /// <summary>
    /// Returns at once for null, otherwise frees contact slots 0, 1, 2, 3 and 5 and then the block;
    /// these include every slot GetContact fills.
    /// </summary>
    internal static unsafe void ReleaseContact(FKContact* pContact) {
        if (pContact == null) {
            return;
        }
        DeleteMember(pContact, 0);
        DeleteMember(pContact, 1 * IntPtr.Size);
        DeleteMember(pContact, 2 * IntPtr.Size);
        DeleteMember(pContact, 3 * IntPtr.Size);
        DeleteMember(pContact, 5 * IntPtr.Size);
        delete(pContact);
    }

    /// <summary>
    /// Frees album slots 0 through 4 and then the block, which covers slots 0 and 4, the only ones
    /// CreateAlbum fills.
    /// </summary>
    internal static unsafe void ReleaseAlbum(flickrAlbum* pAlbum) {
        if (pAlbum == null) {
            return;
        }
        DeleteMember(pAlbum, 0);
        DeleteMember(pAlbum, 1 * IntPtr.Size);
        DeleteMember(pAlbum, 2 * IntPtr.Size);
        DeleteMember(pAlbum, 3 * IntPtr.Size);
        DeleteMember(pAlbum, 4 * IntPtr.Size);
        delete(pAlbum);
    }

    /// <summary>
    /// Frees the pointers at byte offsets 0, 4 and 8, then the block; these offsets are fixed byte
    /// counts, not scaled by IntPtr.Size like the contact and album layouts.
    /// </summary>
    internal static unsafe void ReleasePhotoBriefInfo(flickrPhotoBriefInfo* pPhotoBriefInfo) {
        if (pPhotoBriefInfo == null) {
            return;
        }
        DeleteMember(pPhotoBriefInfo, 0);
        DeleteMember(pPhotoBriefInfo, 4);
        DeleteMember(pPhotoBriefInfo, 8);
        delete(pPhotoBriefInfo);
    }

    /// <summary>
    /// Frees the pointers at byte offsets 0, 4, 8, 20, 24, 32 and 36, then the block; the listed
    /// order has no effect because each slot is freed on its own.
    /// </summary>
    internal static unsafe void ReleasePhoto(flickrPhoto* pPhoto) {
        if (pPhoto == null) {
            return;
        }
        DeleteMember(pPhoto, 32);
        DeleteMember(pPhoto, 4);
        DeleteMember(pPhoto, 24);
        DeleteMember(pPhoto, 20);
        DeleteMember(pPhoto, 8);
        DeleteMember(pPhoto, 0);
        DeleteMember(pPhoto, 36);
        delete(pPhoto);
    }

    /// <summary>
    /// Uses the same scheme for comments, with byte offsets 0, 4, 16, 20, 24, 28 and 36; offsets
    /// not listed, such as 8 and 12, are not freed here.
    /// </summary>
    internal static unsafe void ReleasePhotoComment(flickrComment* pComment) {
        if (pComment == null) {
            return;
        }
        DeleteMember(pComment, 0);
        DeleteMember(pComment, 4);
        DeleteMember(pComment, 16);
        DeleteMember(pComment, 20);
        DeleteMember(pComment, 24);
        DeleteMember(pComment, 28);
        DeleteMember(pComment, 36);
        delete(pComment);
    }

    /// <summary>
    /// Frees the pointers at byte offsets 12, 16, 20 and 24 of a photo-info block before freeing
    /// the block itself.
    /// </summary>
    internal static unsafe void ReleasePhotoInfo(flickrPhotoInfo* pInfo) {
        if (pInfo == null) {
            return;
        }
        DeleteMember(pInfo, 16);
        DeleteMember(pInfo, 12);
        DeleteMember(pInfo, 24);
        DeleteMember(pInfo, 20);
        delete(pInfo);
    }
}
