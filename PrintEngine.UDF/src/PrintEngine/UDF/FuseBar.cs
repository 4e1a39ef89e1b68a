/*
 * Holds a fuse bar's name and module count, which only the constructor sets. Contents starts as
 * one entry built from an empty string and 1, and can be replaced through its setter.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    class FuseBar
    {
        string name;
        int modulesCount;

        public FuseBar(string name, int modulesCount)
        {
            this.name = name;
            this.modulesCount = modulesCount;
            this.Contents = new List<FuseContent>()
            {
                new FuseContent(string.Empty, 1)
            };
        }

        public string Name
        {
            get { return name; }
        }

        public int ModulesCount
        {
            get { return modulesCount; }
        }

        public IEnumerable<FuseContent> Contents { get; set; }
    }
}
