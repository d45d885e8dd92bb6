/*
 * Wraps one XmlDocument bound to a single file path. LoadData reads the file, or creates it with
 * an empty UserData/User skeleton, and the other methods read or edit the nodes selected by
 * _NodePath. Callers must set _NodePath and call LoadData before using the other methods. Each
 * edit saves the whole document back to the file: the file attributes are set to Normal before the
 * save and to Hidden again after it when _IsHidden is set. Errors are swallowed; LoadData returns
 * a message string and the other methods return silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using Fingerprint.Properties;

namespace Fingerprint.Util
{
    public class XmlHelper
    {
        public XmlHelper(string path, bool isHidden = false)
        {
            _FileName = path;
            _IsHidden = isHidden;
            _NodePath = string.Empty;
            // A null resolver stops loading from fetching external DTDs or entities named in the
            // file.
            _xmlDoc.XmlResolver = null;
        }

        #region Private Property

        /// <summary>
        ///     檔案名稱
        /// </summary>
        private String _FileName { get; set; }

        /// <summary>
        ///     是否隱藏檔案
        /// </summary>
        private bool _IsHidden { get; set; }

        #endregion

        #region Public Property

        /// <summary>
        ///     取得或設定 XML 的 Node 路徑
        /// </summary>
        public string _NodePath { get; set; }

        /// <summary>
        ///     XmlDocument 物件
        /// </summary>
        private readonly XmlDocument _xmlDoc = new XmlDocument();

        #endregion

        #region Public Methods

        /// <summary>
        ///     讀取XML檔
        /// </summary>
        public string LoadData()
        {
            // An empty string means success; any exception yields the fixed message instead.
            var errorMsg = string.Empty;

            try
            {
                // check file exist
                if (File.Exists(_FileName))
                {
                    // open XML file
                    _xmlDoc.Load(_FileName);
                }
                else
                {
                    //建立檔案
                    using (var fs = File.Create(_FileName))
                    {
                        // init content

                        var xmlFile = new StringBuilder();

                        // The skeleton holds an empty User element, which becomes the parent that
                        // Information nodes are added under.
                        xmlFile.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                        xmlFile.AppendLine("<UserData>");
                        xmlFile.AppendLine("    <User>");
                        xmlFile.AppendLine("    </User>");
                        xmlFile.AppendLine("</UserData>");

                        // GetBytes returns only the encoded text, with no byte-order mark, even
                        // though the encoding was built with one enabled.
                        var dataFile = new UTF8Encoding(true).GetBytes(xmlFile.ToString());

                        // write to file
                        fs.Write(dataFile, 0, dataFile.Length);

                        // load content
                        _xmlDoc.LoadXml(xmlFile.ToString());
                    }
                }

                // Setting Attributes to Hidden replaces every other attribute the file had.
                if (_IsHidden)
                {
                    var fileInfo = new FileInfo(_FileName);
                    fileInfo.Attributes = FileAttributes.Hidden;
                }
            }
            catch
            {
                errorMsg = "Open File Error !!";
            }

            return errorMsg;
        }

        /// <summary>
        ///     將XML內容轉為Dictionary
        /// </summary>
        public Dictionary<string, string> XmlToDictionary()
        {
            // Each node needs Key and Name attributes. A missing attribute or a repeated Key
            // throws, and the catch then returns the pairs added before it.
            var userInfoAry = new Dictionary<string, string>();
            try
            {
                // With an empty _NodePath, SelectNodes throws and an empty dictionary is returned.
                var nodeList = _xmlDoc.SelectNodes(_NodePath);
                if (nodeList != null)
                {
                    foreach (XmlNode node in nodeList)
                    {
                        var key = node.Attributes["Key"].Value;
                        var name = node.Attributes["Name"].Value;
                        userInfoAry.Add(key, name);
                    }
                }
            }
            catch (Exception)
            {
            }

            return userInfoAry;
        }

        /// <summary>
        ///     移除XML裡的內容
        /// </summary>
        public void RemoveUserInfo(string key)
        {
            try
            {
                var nodeList = _xmlDoc.SelectNodes(_NodePath);
                if (nodeList != null)
                {
                    // The attributes are set to Normal first, because writing over a hidden file
                    // with XmlDocument.Save fails with an access error on Windows.
                    var oldFile = new FileInfo(_FileName);

                    // set file permission as default
                    oldFile.Attributes = FileAttributes.Normal;

                    //陣列跑回圈選出要刪除的item
                    foreach (XmlNode node in nodeList)
                    {
                        // Only the first node whose Key matches is removed, and the file is saved
                        // even when no node matches.
                        if (node.Attributes["Key"].Value == key)
                        {
                            //取得目標的parent，<User>
                            XmlNode parentNode = node.ParentNode;
                            if (parentNode == null) break;
                            //將item刪除
                            parentNode.RemoveChild(node);
                            break;
                        }
                    }

                    // Save XML
                    _xmlDoc.Save(_FileName);

                    // set file permission to hidden
                    if (_IsHidden)
                    {
                        oldFile.Attributes = FileAttributes.Hidden;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     移除XML裡的所有內容
        /// </summary>
        public void RemoveAllUserInfo()
        {
            try
            {
                var nodeList = _xmlDoc.SelectNodes(_NodePath);
                if (nodeList != null)
                {
                    var oldFile = new FileInfo(_FileName);

                    // set file permission as default
                    oldFile.Attributes = FileAttributes.Normal;

                    //陣列跑回圈選出要刪除的item (先複製清單，邊刪邊走會在第一筆後停止)
                    foreach (XmlNode node in nodeList.Cast<XmlNode>().ToList())
                    {
                        //取得目標的parent，<User>
                        XmlNode parentNode = node.ParentNode;
                        //將item刪除
                        parentNode.RemoveChild(node);
                    }

                    // Save XML
                    _xmlDoc.Save(_FileName);

                    // set file permission to hidden
                    if (_IsHidden)
                    {
                        oldFile.Attributes = FileAttributes.Hidden;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     修改XML裡的語系
        /// </summary>
        public void ModifyLanguage(string value)
        {
            try
            {
                var nodeList = _xmlDoc.SelectNodes(_NodePath);

                if (nodeList != null)
                {
                    //陣列跑回圈選出要修改的item
                    foreach (XmlNode node in nodeList)
                    {
                        // Only a node whose Key is "language" is changed. If there is none,
                        // nothing is added, but the file is still saved.
                        if (node.Attributes["Key"].Value == "language")
                        {
                            node.Attributes["Name"].Value = value;
                            break;
                        }
                    }
                }

                // Unlike the remove methods, this method and ModifyUserInfo save the file even
                // when SelectNodes returns null.
                var oldFile = new FileInfo(_FileName);

                // set file permission as default
                oldFile.Attributes = FileAttributes.Normal;

                _xmlDoc.Save(_FileName);

                // set file permission to hidden
                if (_IsHidden)
                {
                    oldFile.Attributes = FileAttributes.Hidden;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     修改XML裡的內容
        /// </summary>
        public void ModifyUserInfo(string tagName, string key, string value)
        {
            try
            {
                var nodeList = _xmlDoc.SelectNodes(_NodePath);

                //取得node裡的倒數第二層的節點
                var nodes = _NodePath.Split('/');
                var nodeRoot = string.Empty;
                int i;
                // Rebuilds the path without its last segment: "UserData/User/Information" gives
                // "UserData/User", the parent that a new node is added under.
                for (i = 0; i < nodes.Length - 1; i++)
                {
                    if (i != 0)
                        nodeRoot += "/";

                    nodeRoot += nodes[i];
                }
                // If that parent is missing, root is null and adding a node throws, so nothing is
                // saved.
                var root = _xmlDoc.SelectSingleNode(nodeRoot);

                var finded = false;
                if (nodeList != null)
                {
                    //陣列跑回圈選出要修改的item
                    foreach (XmlNode node in nodeList)
                    {
                        // Keys are matched by exact text, and only the first match is updated.
                        if (node.Attributes["Key"].Value == key)
                        {
                            node.Attributes["Name"].Value = value;
                            finded = true;
                            break;
                        }
                    }
                }

                //未找到用來修改的item，自行增加一個節點
                if (!finded)
                {
                    //加入新節點
                    var newItem = _xmlDoc.CreateElement(tagName);
                    // The new element is named tagName, so later reads through _NodePath find it
                    // only when tagName equals the last segment of the path.
                    newItem.SetAttribute("Key", key);
                    newItem.SetAttribute("Name", value);
                    //在上層節點下增加新item
                    root.AppendChild(newItem);
                }

                var oldFile = new FileInfo(_FileName);

                // set file permission as default
                oldFile.Attributes = FileAttributes.Normal;

                _xmlDoc.Save(_FileName);

                // set file permission to hidden
                if (_IsHidden)
                {
                    oldFile.Attributes = FileAttributes.Hidden;
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
