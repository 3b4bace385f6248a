// The drama manifest, read by XmlUtil.DeserializeXml<QuavoToManifest> (System.Xml.Serialization.XmlSerializer).
// Its XML shape (names are case-sensitive; episodes and chapters in play order, ids from 1):
//
// <manifest package="jp.quavoto.drama">                  PackageName: the drama's asset folder name
//   <engine version="1" />                               Engine.Version: script engine, "1" = CommandThreadV1
//   <resolution width="1080" height="1920" />            Resolution: width < height plays in portrait
//   <episode id="1">                                     EpisodeManifest.EpisodeId
//     <chapter id="1" name="Chapter 1" path="ep1/ch1.txt" canvas="ep1/canvas.xml">
//                                                        ChapterManifest: ChapterId, Name, Path (script asset), Canvas (canvas asset)
//       <asset path="ep1/ch1.txt" hash="3f2a..." />      AssetManifest: logical Path, Hash = the file name it is
//       <asset path="ep1/canvas.xml" hash="9c41..." />   downloaded and cached as (assets/<package>/<hash>)
//     </chapter>
//   </episode>
// </manifest>
//
// A chapter lists every asset it needs (its script and canvas included); GetAsset(path) looks a path up over all chapters.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuavoTo
{
    [XmlRoot("manifest")]
    public class QuavoToManifest
    {
        public class EngineInfo
        {
            [XmlAttribute("version")]
            public string Version;
        }

        public class ResolutionInfo
        {
            [XmlAttribute("width")]
            public int width;
            [XmlAttribute("height")]
            public int height;
        }

        [XmlAttribute("package")]
        public string PackageName;
        [XmlElement("engine")]
        public EngineInfo Engine;
        [XmlElement("resolution")]
        public ResolutionInfo Resolution;
        [XmlElement("episode")]
        public List<EpisodeManifest> Episodes = new List<EpisodeManifest>();

        Dictionary<string, AssetManifest> m_assets;

        /// <summary>The asset with that logical path in any chapter, null if absent.</summary>
        public AssetManifest GetAsset(string path)
        {
            AssetManifest asset;
            return path != null && AssetTable().TryGetValue(path, out asset) ? asset : null;
        }

        /// <summary>Every asset of the drama, once per path.</summary>
        public List<AssetManifest> GetAssets()
        {
            return new List<AssetManifest>(AssetTable().Values);
        }

        Dictionary<string, AssetManifest> AssetTable()
        {
            if (m_assets == null)
            {
                m_assets = new Dictionary<string, AssetManifest>();
                foreach (EpisodeManifest e in Episodes)
                    foreach (ChapterManifest c in e.Chapters)
                        foreach (AssetManifest a in c.Assets)
                            if (a.Path != null && !m_assets.ContainsKey(a.Path))
                                m_assets.Add(a.Path, a);
            }
            return m_assets;
        }
    }

    public class EpisodeManifest
    {
        [XmlAttribute("id")]
        public int EpisodeId;
        [XmlElement("chapter")]
        public List<ChapterManifest> Chapters = new List<ChapterManifest>();
    }

    public class ChapterManifest
    {
        [XmlAttribute("id")]
        public int ChapterId;
        [XmlAttribute("name")]
        public string Name;
        [XmlAttribute("path")]
        public string Path;
        [XmlAttribute("canvas")]
        public string Canvas;
        [XmlElement("asset")]
        public List<AssetManifest> Assets = new List<AssetManifest>();
    }

    public class AssetManifest
    {
        [XmlAttribute("path")]
        public string Path;
        [XmlAttribute("hash")]
        public string Hash;
    }
}
