// The application's native blocks, which Module1 reaches only through pointers and byte offsets.
// A size is declared where the host allocates the block itself: the engine holds 22 pointer slots
// (see the Engine…Offset slots of Module1), the upload limits eight 8-byte fields.
internal unsafe struct flickrEngine { private fixed long slots[22]; }
internal unsafe struct FKUploadLimit { private fixed long fields[8]; }
internal struct FKContact { }
internal struct flickrAlbum { }
internal struct flickrPeopleTag { }
internal struct flickrPhotoBriefInfo { }
internal struct flickrPhoto { }
internal struct flickrComment { }
internal struct flickrPhotoInfo { }
internal struct CSocialCritSec { }
internal struct CSocialAutoLock { }
internal struct _RTL_CRITICAL_SECTION { }
