/*
 * Hold the text, web page, image, video and music content to be shared, each behind a shared
 * media-name field. The classes that carry an image read it from a stored file path into a static
 * byte array and pin it with a GCHandle. getImageBuf hands out the pinned address, which stays
 * fixed while unmanaged code reads it, and getImageLength reports the file's size. The buffer,
 * handle and pointer are static per class, so all instances of one class share them, and each
 * getImageBuf call replaces the previous buffer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Base holder for the media name; the subclasses other than the web one set a fixed name in their
/// constructors.
/// </summary>
public class GShareBaseMedia 
{
	private String m_strMediaName = null;

	public GShareBaseMedia ()
	{

	}

	public String getMediaName()
	{
		return m_strMediaName;
	}
	public void setMediaName(String strMediaName)
	{
		m_strMediaName = strMediaName;
	}
};

public class GShareTextMedia: GShareBaseMedia
{
	private String m_strText = null;

	/// <summary>
	/// Sets a fixed media name for text content.
	/// </summary>
	public GShareTextMedia()
	{
		setMediaName("文字");
	}

	public String getText()
	{
		return m_strText;
	}

	public void setText(String strText)
	{
		m_strText = strText;
	}
};

/// <summary>
/// Describes a web page to share: its URL, title, description and a thumbnail file path. Unlike the
/// other subclasses, it leaves the media name null.
/// </summary>
public class GShareWebMedia: GShareBaseMedia
{
	private String m_strWebPageUrl= null;
	private String m_strTitle = null;
	private String m_strDescription = null;
	public String m_strBmpThumbPath = null;

	/// <summary>
	/// Static, so every instance shares the most recently read thumbnail.
	/// </summary>
	public static byte[] bytesBuf = new byte [1];
	public static IntPtr pBuf;

	public GShareWebMedia()
	{
	}
	
	private static GCHandle hBuf;
	/// <summary>
	/// Frees the previous pin before pinning the new array, so only one buffer per class is pinned
	/// at a time. An empty file returns before re-pinning, so pBuf still points at the earlier
	/// bytes, or is IntPtr.Zero if nothing was pinned yet.
	/// </summary>
	private static void ReadImageFile(string strImagePath)
	{
		bytesBuf = System.IO.File.ReadAllBytes (strImagePath);
		if (bytesBuf.Length == 0)
			return;
		if (hBuf.IsAllocated)
			hBuf.Free ();
		hBuf = GCHandle.Alloc (bytesBuf, GCHandleType.Pinned);
		pBuf = hBuf.AddrOfPinnedObject ();
	}
	/// <summary>
	/// Rereads the thumbnail file on every call and returns the address of the pinned copy.
	/// </summary>
	public IntPtr getImageBuf()
	{
		ReadImageFile (m_strBmpThumbPath);
		return pBuf;
	}
	
	/// <summary>
	/// Reads the size from the file system rather than from the buffer, so it matches getImageBuf
	/// only while the file is unchanged.
	/// </summary>
	public int getImageLength()
	{
		return  (int)new FileInfo (m_strBmpThumbPath).Length;
	}


	public String getWebPageUrl()
	{
		return m_strWebPageUrl;
	}

	public void setWebPageUrl(String strWebPageUrl)
	{
		m_strWebPageUrl = strWebPageUrl;
	}

	public String getTitle()
	{
		return m_strTitle;
	}
	
	public void setTitle(String title)
	{
		m_strTitle = title;
	}

	public String getDescription()
	{
		return m_strDescription;
	}

	public void setDescription(String strDescription)
	{
		m_strDescription = strDescription;
	}

	public void setThumb(String strBmpThumb)
	{
		m_strBmpThumbPath = strBmpThumb;
	}
};


/// <summary>
/// Image variant: the pinned bytes come from the image path itself instead of a thumbnail.
/// </summary>
public class GShareVendorSDKImageMedia : GShareBaseMedia
{
	private String m_strTitle = null;
	private String m_strDescription = null;
	public String m_strImagePath = null;
	
	public static byte[] bytesBuf = new byte [1];
	public static IntPtr pBuf;
	
	public GShareVendorSDKImageMedia()
	{
		setMediaName("图片");
	}
	
	private static GCHandle hBuf;
	/// <summary>
	/// Follows the same rules as the web class: the previous pin is freed and replaced, and an
	/// empty file keeps the earlier pointer.
	/// </summary>
	private static void ReadImageFile(string strImagePath)
	{
		bytesBuf = System.IO.File.ReadAllBytes (strImagePath);
		if (bytesBuf.Length == 0)
			return;
		if (hBuf.IsAllocated)
			hBuf.Free ();
		hBuf = GCHandle.Alloc (bytesBuf, GCHandleType.Pinned);
		pBuf = hBuf.AddrOfPinnedObject ();
	}
	
	public IntPtr getImageBuf()
	{
		ReadImageFile (m_strImagePath);
		return pBuf;
	}
	
	public int getImageLength()
	{
		return  (int)new FileInfo (m_strImagePath).Length;
	}

	public void setImage(String strImagepath)
	{
		m_strImagePath = strImagepath;
	}
	
	public String getTitle() 
	{
		return m_strTitle;
	}
	
	public void setTitle(String strTitle)
	{
		m_strTitle = strTitle;
	}
	
	public String getDescription() 
	{
		return m_strDescription;
	}
	
	public void setDescription(String strDescription) 
	{
		m_strDescription = strDescription;
	}
};

/// <summary>
/// Video variant: holds the video and stream URLs, with a thumbnail pinned the same way as in the
/// web class.
/// </summary>
public class GShareVendorSDKVideoMedia: GShareBaseMedia
{
	private String m_strVideoUrl= null;
	private String m_strTitle = null;
	private String m_strDescription = null;
	public String m_strBmpThumbPath = null;
	public String m_strStreamUrl= null;
	
	public static byte[] bytesBuf = new byte [1];
	public static IntPtr pBuf;
	
	public GShareVendorSDKVideoMedia()
	{
		setMediaName("视频");
	}
	
	private static GCHandle hBuf;
	private static void ReadImageFile(string strImagePath)
	{
		bytesBuf = System.IO.File.ReadAllBytes (strImagePath);
		if (bytesBuf.Length == 0)
			return;
		if (hBuf.IsAllocated)
			hBuf.Free ();
		hBuf = GCHandle.Alloc (bytesBuf, GCHandleType.Pinned);
		pBuf = hBuf.AddrOfPinnedObject ();
	}
	public IntPtr getImageBuf()
	{
		ReadImageFile (m_strBmpThumbPath);
		return pBuf;
	}
	
	public int getImageLength()
	{
		return  (int)new FileInfo (m_strBmpThumbPath).Length;
	}
	
	public String getStreamUrl()
	{
		return m_strStreamUrl;
	}
	
	public void setStreamUrl(String strStreamUrl)
	{
		m_strStreamUrl = strStreamUrl;
	}
	
	public String getVideoUrl()
	{
		return m_strVideoUrl;
	}

	public void setVideoUrl(String strVideoUrl)
	{
		m_strVideoUrl = strVideoUrl;
	}
	
	public String getTitle()
	{
		return m_strTitle;
	}
	
	public void setTitle(String strTitle)
	{
		m_strTitle = strTitle;
	}
	
	public String getDescription()
	{
		return m_strDescription;
	}
	
	public void setDescription(String strDescription)
	{
		m_strDescription = strDescription;
	}
	
	public void setThumb(String strBmpThumb)
	{
		m_strBmpThumbPath = strBmpThumb;
	}
};

/// <summary>
/// Music variant: holds the music and stream URLs, with a thumbnail pinned the same way as in the
/// web class.
/// </summary>
public class GShareVendorSDKMusicMedia: GShareBaseMedia
{
	private String m_strMusicUrl= null;
	private String m_strTitle = null;
	private String m_strDescription = null;
	public String m_strBmpThumbPath = null;
	public String m_strStreamUrl= null;
	
	public static byte[] bytesBuf = new byte [1];
	public static IntPtr pBuf;
	
	public GShareVendorSDKMusicMedia()
	{
		setMediaName("音频");
	}
	
	private static GCHandle hBuf;
	private static void ReadImageFile(string strImagePath)
	{
		bytesBuf = System.IO.File.ReadAllBytes (strImagePath);
		if (bytesBuf.Length == 0)
			return;
		if (hBuf.IsAllocated)
			hBuf.Free ();
		hBuf = GCHandle.Alloc (bytesBuf, GCHandleType.Pinned);
		pBuf = hBuf.AddrOfPinnedObject ();
	}
	public IntPtr getImageBuf()
	{
		ReadImageFile (m_strBmpThumbPath);
		return pBuf;
	}
	
	public int getImageLength()
	{
		return  (int)new FileInfo (m_strBmpThumbPath).Length;
	}
	
	public String getStreamUrl()
	{
		return m_strStreamUrl;
	}
	
	public void setStreamUrl(String strStreamUrl)
	{
		m_strStreamUrl = strStreamUrl;
	}
	
	public String getMusicUrl()
	{
		return m_strMusicUrl;
	}
	
	public void setMusicUrl(String strMusicUrl)
	{
		m_strMusicUrl = strMusicUrl;
	}
	
	public String getTitle()
	{
		return m_strTitle;
	}
	
	public void setTitle(String strTitle)
	{
		m_strTitle = strTitle;
	}
	
	public String getDescription()
	{
		return m_strDescription;
	}
	
	public void setDescription(String strDescription)
	{
		m_strDescription = strDescription;
	}
	
	public void setThumb(String strBmpThumb)
	{
		m_strBmpThumbPath = strBmpThumb;
	}
};
