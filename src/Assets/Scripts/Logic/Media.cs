/*
 * Lets the user pick a JPG or PNG image and uploads files to the server. onMediaSelect opens the
 * standalone file browser when Main.BUILD_STANDALONE is set and NativeFilePicker otherwise, then
 * passes the path to onSelect only if the file exists and is under the size limit. A cancelled
 * pick or an oversized file calls onCancel, and an oversized file also shows an info window.
 * onSend and onUpdate read the chosen file, send it through Queries.sendMedia and hand the
 * returned media id to their callback.
 */
using Logic;
using SimpleJSON;
using System;
using System.IO;
using UnityEngine;

namespace Assets.Scripts.Logic {
    class Media {
        /// <summary>
        /// size is multiplied by 1024 before it is compared with BaseUtils.FileSize, so size 500
        /// gives a limit of 512000, and the warning divides back to show 500. The comparison is
        /// strict, so a file exactly at the limit is rejected.
        /// </summary>
        public static void onMediaSelect(int size, Action<string> onSelect, Action onCancel) {
            size = size * 1024;
            if (Main.BUILD_STANDALONE) {
                string[] ext = { "jpg", "png" };
                var extensions = new[] {
                            new SFB.ExtensionFilter("Images", ext)
                        };
                // Multi-select is off, so only paths[0] is used; a null or empty array means the
                // dialog was cancelled.
                SFB.StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensions, false, (string[] paths) => {
                    if (paths == null || paths.Length == 0) {
                        if (onCancel != null) {
                            onCancel();
                        }
                    } else {
                        if (File.Exists(paths[0])) {
                            if (BaseUtils.FileSize(paths[0]) < size) {
                                if (onSelect != null) {
                                    onSelect(paths[0]);
                                }
                            } else {
                                if (onCancel != null) {
                                    onCancel();
                                }
                                WindowInfo.showInfo("Сообщение", "Допустимый размер файла до "+ Mathf.Round(size / 1024).ToString() +" кб", "Ok", "WindowInfo");
                            }
                        }
                    }
                });
            } else {
                // Both extensions are converted to the picker's file types and passed to PickFile
                // as its allowed types.
                var imgformat = NativeFilePicker.ConvertExtensionToFileType("jpg");
                var pngformat = NativeFilePicker.ConvertExtensionToFileType("png");
                NativeFilePicker.PickFile((path) => {
                    if (path == null) {
                        if (onCancel != null) {
                            onCancel();
                        }
                    } else {
                        if (File.Exists(path)) {
                            if (BaseUtils.FileSize(path) < size) {
                                if (onSelect != null) {
                                    onSelect(path);
                                }
                            } else {
                                if (onCancel != null) {
                                    onCancel();
                                }
                                WindowInfo.showInfo("Сообщение", "Допустимый размер файла до " + Mathf.Round(size / 1024).ToString() + " кб", "Ok", "WindowInfo");
                            }
                        }
                    }
                }, new string[] { imgformat, pngformat });
            }
        }

        /// <summary>
        /// Uploads the file with an empty id. An empty mediaFile sends nothing and calls neither
        /// callback. onSend gets the id from the MEDIA_TABLE node of the reply; a reply without
        /// that node calls no callback.
        /// </summary>
        public static void onSend(string mediaFile, string type, string val, Action<string> onSend, Action onError) {
            if (mediaFile != "") {
                byte[] fileimg = File.ReadAllBytes(mediaFile);
                var filename = Path.GetFileName(mediaFile);
                Queries.sendMedia("", filename, type, val, fileimg, (data) => {
                    if (data != null && data[Model.MEDIA_TABLE] != null) {
                        var mediaId = (string)data[Model.MEDIA_TABLE]["id"];
                        if (onSend != null) {
                            onSend(mediaId);
                        }
                    }
                }, (data) => {
                    if (onError != null) {
                        onError();
                    }
                });
            }
        }
        
        /// <summary>
        /// Same upload as onSend, but passes the given id to Queries.sendMedia instead of an empty
        /// string.
        /// </summary>
        public static void onUpdate(string id, string mediaFile, string type, string val, Action<string> onSend, Action onError) {
            if (mediaFile != "") {
                byte[] fileimg = File.ReadAllBytes(mediaFile);
                var filename = Path.GetFileName(mediaFile);
                Queries.sendMedia(id, filename, type, val, fileimg, (data) => {
                    if (data != null && data[Model.MEDIA_TABLE] != null) {
                        var mediaId = (string)data[Model.MEDIA_TABLE]["id"];
                        if (onSend != null) {
                            onSend(mediaId);
                        }
                    }
                }, (data) => {
                    if (onError != null) {
                        onError();
                    }
                });
            }
        }
    }
}
