/*
 * Builds one revision record from a tab-separated line: a file name, a transform and a version.
 */
using System;
using UnityEngine;
    public class RevisionInfo
    {
        public RevisionInfo(string str)
        {
            // Field 0 is the file name, fields 1 to 3 the position, 4 to 6 the Euler angles in
            // degrees and 7 the version; scale is one, fewer than 8 fields throws, and float.Parse
            // uses the current culture.
            String[] array = str.Split('\t');
            this.filename = array[0];
            this.Transform = Matrix4x4.TRS(
            new Vector3(float.Parse(array[1]), float.Parse(array[2]), float.Parse(array[3])),
            Quaternion.Euler(float.Parse(array[4]), float.Parse(array[5]), float.Parse(array[6])), Vector3.one);
            this.VersionDate = new Version_Date();
            this.VersionDate.SetVersion(array[7]);
        }
        public string filename { get; set; }
        public Version_Date VersionDate { get; set; }
        public Matrix4x4 Transform { get; set; }
    }
