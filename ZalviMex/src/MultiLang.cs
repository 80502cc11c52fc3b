/*
 * Holds the user-interface strings of one language at a time, loaded from XML files in which each
 * child of the root maps a tag name to its text. Init must run first: it reads resource names from
 * an embedded text file in the calling assembly, loads each named embedded XML file, then adds
 * matching XML files from a lang folder, and stores them all in langList with the embedded ones
 * first. SetLanguage loads one entry into Items sorted by tag, and LangItem finds tags there by
 * binary search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace ZalviMex
{
    public static class MultiLang
    {
        /// <summary>
        /// One translated string: tag is the XML node name and tag_value is its inner text.
        /// </summary>
        private class langItem
        {
            public string tag;
            public string tag_value;
        }

        /// <summary>
        /// Sorted by tag in SetLanguage, because LangItem's binary search depends on that order.
        /// </summary>
        private static langItem[] Items;
        /// <summary>
        /// One selectable language: its name from the lang attribute, and where to load it from.
        /// </summary>
        private class langs
        {
            /// <summary>
            /// 0 means fullFileName is a manifest resource name in the assembly, and 1 means it is
            /// a disk path; SetLanguage branches on this value.
            /// </summary>
            public int Location;
            public string language;
            public string fullFileName;
        }
        /// <summary>
        /// Built by Init, embedded languages first and then folder files; currentLanguage is an
        /// index into it.
        /// </summary>
        private static langs[] langList;
        /// <summary>
        /// Set to the child count of the first embedded file that loads; nothing else in this class
        /// reads it.
        /// </summary>
        private static int itemsCount;
        /// <summary>
        /// Init sets this to -1, meaning no language has been chosen yet.
        /// </summary>
        private static int currentLanguage;

        /// <summary>
        /// Returns "" when no language is loaded or the tag is absent. For example, with items
        /// sorted as "btnOk", "mnuFile", a search for "mnuFile" returns index 1, while "mnuEdit"
        /// gives a negative index and so "".
        /// </summary>
        public static string LangItem(string tag)
        {
            //must adopt a full tag value and use binary search
            int idx;
            langItem itm;
            IComparer myComparer = new TagComparer();

            itm = new langItem();
            itm.tag = tag;

            if (Items == null || Items.Length == 0) return "";

            // Uses the same comparer as the sort in SetLanguage; if a tag appears more than once,
            // any one of the matches may be returned.
            idx = Array.BinarySearch(Items, 0, Items.Length, itm, myComparer);
            
            if (idx >= 0)
            {
                return Items[idx].tag_value;
            }
            else
            {
                return "";
            }
        } 

        /// <summary>
        /// Only builds the language list and loads no strings. NMSpace must be the resource prefix
        /// of the calling assembly's embedded files, and LanguageFileID must equal the appl
        /// attribute of any folder file that is to be listed.
        /// </summary>
        public static void Init(string LanguageFileID, string NMSpace)
        {
            try
            {
                XmlDocument xmlDoc;
                XmlNode xmlIN;
                string[] sFiles;
                int listed;
                XmlDocument xmlR;
                XmlNode xmlSetc;
                ArrayList lLangs = new ArrayList();
                ArrayList eLangs = new ArrayList();

                // Resources come from the assembly that called Init; SetLanguage also uses its own
                // caller's assembly, so both should be called from the same one.
                Assembly myAssembly = Assembly.GetCallingAssembly();
                Stream myStream = myAssembly.GetManifestResourceStream(NMSpace + ".lang.available.txt");
                Stream myStream2;
                StreamReader sr = new StreamReader(myStream);
                
                //first we read from embedded resource
                string line;
                itemsCount = 0;
                while ((line = sr.ReadLine()) != null)
                {
                    langs l = new langs();
                    line = line.Trim();
                    l.Location = 0;

                    // For example, NMSpace "App" and the line "en.xml" give "App.lang.en.xml",
                    // which SetLanguage later passes back to GetManifestResourceStream.
                    l.fullFileName = NMSpace + ".lang." + line;

                    // A listed file that is missing, is not valid XML or has no lang attribute
                    // throws inside this block and is skipped.
                    try
                    {
                        myStream2 = myAssembly.GetManifestResourceStream(NMSpace + ".lang." + line);
                        xmlDoc = new XmlDocument();
                        xmlDoc.Load(myStream2);
                        myStream2.Close();

                        xmlIN = xmlDoc.DocumentElement;
                        if (itemsCount == 0)
                        {
                            itemsCount = xmlIN.ChildNodes.Count;
                        }

                        l.language = xmlIN.Attributes["lang"].InnerText;
                        eLangs.Add(l);
                    }
                    catch
                    { }
                }//while lines
                sr.Close();

                // After every Init, a language has to be chosen again with SetLanguage.
                currentLanguage = -1;

                //now let's see if there is a localdirectory called 'lang'
                string runDir;
                // The folder is looked for beside the file of the assembly that contains this
                // class, not in the working directory.
                runDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                runDir = runDir + "\\lang";

                if (Directory.Exists(runDir))
                {
                    xmlR = new XmlDocument();
                    xmlR.XmlResolver = null;
                    //language files are xml
                    sFiles = Directory.GetFiles(runDir, "*.xml");

                    if (sFiles.Length > 0)
                    {
                        //process files definitions
                        listed = 0;
                        foreach (string filename in sFiles)
                        {
                            try
                            {
                                xmlR.Load(filename);
                                xmlSetc = xmlR.DocumentElement;
                                // A folder file is listed only if its root is language, it has
                                // both lang and appl, its lang is not English and its appl equals
                                // LanguageFileID; a file that fails to load is skipped.
                                if (xmlSetc.Name == "language")
                                {
                                    if (xmlSetc.Attributes["lang"] != null && xmlSetc.Attributes["appl"] != null)
                                    {
                                        if (xmlSetc.Attributes["lang"].InnerText != "English")
                                        {
                                            //this file can be listed on langs because the
                                            //lang attribute isnot 'english'
                                            if (xmlSetc.Attributes["appl"].InnerText == LanguageFileID)//bingo!
                                            {
                                                langs l = new langs();
                                                l.language = xmlSetc.Attributes["lang"].InnerText;
                                                l.fullFileName = filename;
                                                l.Location = 1;
                                                lLangs.Add(l);
                                            }

                                        }
                                    }
                                }//if tag is language
                            }
                            catch
                            {

                            }//try file
                        }//foreach file
                    }
                    else
                    {
                        langList = null;
                    }

                }//if has directory

                // Now we have a list and we must form the langs collection
                listed = lLangs.Count + eLangs.Count;
                // Because embedded entries come first, a folder file whose lang name matches an
                // embedded one is never chosen by SetLanguage's search.
                langList = new langs[listed];
                listed = 0;
                foreach (langs xx in eLangs)
                {
                    langList[listed] = xx;
                    listed++;
                }

                foreach (langs xx in lLangs)
                {
                    langList[listed] = xx;
                    listed++;
                }

            }//self try globally
            catch (Exception ex)
            {
                // Any failure in Init is only shown to the user. If it happens before the language
                // list is rebuilt, langList keeps whatever value it held before.
                MessageBox.Show(ex.Message);
            }
        
        }

        /// <summary>
        /// Compares tags with string.CompareTo, which is culture-sensitive; the sort and the search
        /// must both use this class so that they agree on the order.
        /// </summary>
        public class TagComparer : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                langItem xx = (langItem)x;
                langItem yy = (langItem)y;
                return (xx.tag.CompareTo(yy.tag));
            }

        }

        /// <summary>
        /// Returns the loaded language's name, or "" when none has been chosen since Init.
        /// </summary>
        public static string GetLanguage()
        {
            if (currentLanguage == -1) return "";
            else return langList[currentLanguage].language;
        }

        /// <summary>
        /// Takes the first langList entry whose name exactly matches lang, replaces Items with the
        /// children of its root, sorted, and returns true. Returns false if langList is null or
        /// nothing matches, and in that case keeps the old strings. Load errors are not caught
        /// here.
        /// </summary>
        public static Boolean SetLanguage(string lang)
        {
            Assembly myAssembly = Assembly.GetCallingAssembly();
            Stream myStream;
            int nL;
            XmlDocument xmlDoc;
            XmlNode xmlIN;
            XmlNodeList noddItems;
            int ll;

            if (langList != null)
            {
                if (langList.Length > 0)
                {
                    //look for language
                    for (nL = 0; nL < langList.Length; nL++)
                    {
                        if (lang == langList[nL].language)
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.XmlResolver = null;
                            //english is hardcoded and embedded
                            if (langList[nL].Location == 1)
                            {
                                xmlDoc.Load(langList[nL].fullFileName);
                            }
                            else
                            {
                                myStream = myAssembly.GetManifestResourceStream(langList[nL].fullFileName);
                                xmlDoc.Load(myStream);
                                myStream.Close();
                            }
                            xmlIN = xmlDoc.DocumentElement;

                            noddItems = xmlIN.ChildNodes;

                            //load full file
                            Items = new langItem[noddItems.Count];
                            ll = 0;
                            // Every child node becomes an item, including non-element nodes such
                            // as comments, whose Name is "#comment".
                            foreach (XmlNode xItem in noddItems)
                            {
                                Items[ll] = new langItem();
                                Items[ll].tag = xItem.Name;
                                Items[ll].tag_value = xItem.InnerText;
                                ll++;
                            }

                            IComparer myComparer = new TagComparer();

                            Array.Sort(Items, 0, Items.Length, myComparer);

                            // This is set only after Items has been rebuilt, so a load that throws
                            // leaves both the old strings and the old selection.
                            currentLanguage = nL;

                            return true;
                        }

                    }
                }
            }//not null
            else
            {
                return false;
            }

            return false;
        }//setlanguage

        /// <summary>
        /// Lists the names in the same order that SetLanguage searches them.
        /// </summary>
        public static string[] AvailableLanguages()
        {
            string[] rslt;
            int i;
            
            if (langList != null)
            {
                if (langList.Length > 0)
                {
                    rslt = new string[langList.Length];
    
                    for (i = 0; i < langList.Length; i++)
                    {
                        rslt[i] = langList[i].language;
                    }

                    return rslt;
                }
            
            }
            // With no languages, the caller gets a one-element array holding "", not null or an
            // empty array.
            rslt = new string[1];
            rslt[0] = "";
            return rslt;
        }
    }
}
