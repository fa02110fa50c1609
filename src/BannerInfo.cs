/*
 * Describes a promotional banner with its link, image location, display settings and cached image
 * data, plus a text dump and identity by name.
 */
using System;

using UnityEngine;

public class BannerInfo
{
    public string name { get; set; }
    public string linkURL { get; set; }
    public string imageURL { get; set; }
    public string buttonText { get; set; }
    public string label { get; set; }
    public string displayingMode { get; set; }
    public string imagePath { get; set; }
    public int value { get; set; }
    public byte[] CachedImageBytes { get; set; }
    public Texture2D CachedTexture2D { get; set; }

    public override string ToString()
    {
        // Slot 4 holds value, and label and displayingMode follow it; imagePath and the cached
        // image are left out.
        return string.Format("0 {0}\r\n" +
             "1 {1}\r\n" +
             "2 {2}\r\n" +
             "3 {3}\r\n" +
             "4 {4}\r\n" +
             "5 {5}\r\n" +
             "6 {6}\r\n",
            this.name,
            this.linkURL,
            this.imageURL,
            this.buttonText,
            this.value,
            this.label,
            this.displayingMode
            );
    }
    public override bool Equals(System.Object obj)
    {
        // Equality and hashing use only name, so same-named banners match in sets and
        // dictionaries; obj must be a BannerInfo and name non-null.
        return name.Equals(((BannerInfo)obj).name);
    }
    public override int GetHashCode()
    {
        return name.GetHashCode();
    }
}
