// Stand-in for Paroxe PDF Renderer's PDFViewer: keeps the document it was given (web URL, file path or bytes), its source type and the current page; nothing is rendered.
using System.IO;
using System.Linq;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFViewer : MonoBehaviour
    {
        public enum FileSourceType { None, Web, FilePath, Bytes }

        public FileSourceType FileSource = FileSourceType.None;
        public string FileURL = "";
        public string FilePath = "";
        public byte[] Bytes;
        public string Password = "";
        public int CurrentPageIndex;

        /// <summary>
        /// The document's file name, never null: the file part of FilePath, or of FileURL after its last '/'
        /// (query included, characters unfit for a file name turned into '_'); "" for bytes or no document.
        /// </summary>
        public string FileName
        {
            get
            {
                if (FileSource == FileSourceType.FilePath) return Path.GetFileName(FilePath ?? "");
                if (FileSource != FileSourceType.Web || string.IsNullOrEmpty(FileURL)) return "";
                var bad = Path.GetInvalidFileNameChars().Concat(new[] { '?', '*', ':', '"', '<', '>', '|', '\\', '/' }).ToArray();
                var tail = FileURL.Substring(FileURL.LastIndexOf('/') + 1);
                return new string(tail.Select(c => bad.Contains(c) ? '_' : c).ToArray());
            }
        }

        public void LoadDocumentFromWeb(string url, string password = "", int pageIndex = 0)
        {
            load(FileSourceType.Web, password, pageIndex);
            FileURL = url ?? "";
        }

        public void LoadDocumentFromFile(string filePath, string password = "", int pageIndex = 0)
        {
            load(FileSourceType.FilePath, password, pageIndex);
            FilePath = filePath ?? "";
        }

        public void LoadDocumentFromBytes(byte[] bytes, string password = "", int pageIndex = 0)
        {
            load(FileSourceType.Bytes, password, pageIndex);
            Bytes = bytes;
        }

        public void UnloadDocument() { load(FileSourceType.None, "", 0); }

        void load(FileSourceType source, string password, int pageIndex)
        {
            FileSource = source;
            FileURL = FilePath = "";
            Bytes = null;
            Password = password ?? "";
            CurrentPageIndex = pageIndex;
        }
    }
}
