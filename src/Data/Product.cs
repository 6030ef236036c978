/*
 * XML-mapped record with a Url, three file paths, a version, two integer fields and an Items list
 * that may be null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace wellevia.Data
{
    [Serializable()]
    [XmlRoot(ElementName = "Product")]
    public class Product
    {
        public string Url { get; set; }
        public string PathExe { get; set; }
        public string PathIni { get; set; }
        public string PathPdf { get; set; }
        public string Version { get; set; }
        public int LSA { get; set; }
        public int LSU { get; set; }
        public List<Item>? Items { get; set; }
    }
}
