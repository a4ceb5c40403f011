/*
 * Holds a record whose contents string encodes a tree of fixed-width labels, built once in the
 * constructor and then rendered or searched. ParseContents reads the string as parent/child label
 * pairs, each label subCode characters wide, and hangs each child under the first node already
 * named as its parent. FormatTree draws the tree as indented text for ToString and for both forms
 * of Serialize. FindDepth reports how deep a label sits, sharing the depthIndex field with the
 * recursive SearchDepth.
 */
using System;

using System.Collections.Generic;

namespace Routing
{
    class TreeRecord : Record
    {
        readonly string recordTypeText;
        readonly string contentsText;
        private TreeNode rootNode;
        private int depthIndex;

        public TreeRecord(string csName, byte[] bytesData, string recordType, string recordContents, int subCode)
            : base(csName, bytesData)
        {
            recordTypeText = recordType;
            contentsText = recordContents;
            ParseContents(subCode);
        }

        public string RecordType
        {
            get
            {
                return recordTypeText;
            }
        }

        public string RecordContents
        {
            get
            {
                return contentsText;
            }
        }

        /// <summary>
        /// The length must be a whole number of pairs, and a subCode of zero makes the modulo throw
        /// DivideByZeroException. Example with subCode 4: 0000ABCDABCDEFGH gives root 0000 with
        /// child ABCD, then EFGH under ABCD. Empty contents leave rootNode null.
        /// </summary>
        private void ParseContents(int subCode)
        {
            if (contentsText.Length % (subCode * 2) != 0)
            {
                throw new Exception(string.Format("recordContents.Length wasn't a multiple of subCode ({0}): {1}", subCode, contentsText));
            }

            for (int iChar = 0; iChar < contentsText.Length;)
            {
                string sminus1 = contentsText.Substring(iChar, subCode);
                iChar += subCode;
                string s = contentsText.Substring(iChar, subCode);
                iChar += subCode;

                // The first pair defines the root and its first child. Each later pair must name a
                // parent already in the tree, or parsing throws.
                if (rootNode == null)
                {
                    rootNode = new TreeNode(sminus1, s);
                    continue;
                }

                TreeNode levelMinus1 = FindNode(rootNode, sminus1);
                if (levelMinus1 == null)
                {
                    throw new NotImplementedException("DataDescriptiveRecord Parse Error");
                }
                levelMinus1.Children.Add(new TreeNode(s));
            }
        }

        /// <summary>
        /// Depth-first, pre-order search. With duplicate names the first match in that order wins,
        /// and null means no match.
        /// </summary>
        private TreeNode FindNode(TreeNode curLevel, string dn)
        {
            if (curLevel.Name==dn)
            {
                return curLevel;
            }

            foreach (TreeNode sublevel in curLevel.Children)
            {
                TreeNode _sublevel = sublevel;
                TreeNode recrest = FindNode(_sublevel, dn);
                if (recrest != null)
                {
                    return recrest;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth 0 (the root) gets no prefix, and depth n gets n-1 double spaces then |__, so depth
        /// 2 prints '  |__name'. A null node yields an empty string.
        /// </summary>
        private string FormatTree(TreeNode curLevel, int tabLevel)
        {
            if (curLevel == null)
            {
                return "";
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("");

            for (int itab = 1; itab <= tabLevel-1; itab++)
            {
                sb.Append("  ");
            }
            if (tabLevel >= 1)
            {
                sb.Append("|__");
            }

            sb.Append(curLevel.Name+System.Environment.NewLine);

            foreach (TreeNode subLevel in curLevel.Children)
            {
                TreeNode _subLevel = subLevel;
                sb.Append(FormatTree(_subLevel, tabLevel + 1));
            }

            // A depth-1 node with children is followed by an extra closing |__ line.
            if (tabLevel==1)
            {
                if (curLevel.Children.Count > 0)
                {
                    sb.Append("   |__" + System.Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return base.ToString() + " recordType = " + RecordType + System.Environment.NewLine + FormatTree(rootNode, 0) + System.Environment.NewLine;
        }

        /// <summary>
        /// Verbose output labels each inherited leader value on its own line. The compact form
        /// writes the same values after numeric tags on fewer lines, followed by the tree.
        /// </summary>
        public override string Serialize(bool verbose)
        {
            if (verbose)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("Leader:");
                sb.AppendLine("Leader Length = " + (int)Kind + " (" + Kind.ToString() + ")");
                sb.AppendLine("Base Address of Data = " + (int)Flavor + " (" + Flavor.ToString() + ")");
                sb.AppendLine("Application Indicator = " + new string(ZeroFill));
                sb.AppendLine("Length of Field Control Field = " + OpenMarker.ToString() + CloseMarker.ToString());
                sb.AppendLine("Length of Data-Record ID = " + new string(SpaceFill));
                sb.AppendLine("Record Type = " + RecordType);

                sb.AppendLine("Contents:");

                sb.AppendLine(FormatTree(rootNode, 0));

                return sb.ToString();
            }

            return "1080.8=" + (int)Kind + (int)Flavor + " 1110.8=" + OpenMarker.ToString() + CloseMarker.ToString() + new string(SpaceFill) + System.Environment.NewLine + " 1090.2 " + RecordType + System.Environment.NewLine + " 1060.5=" + System.Environment.NewLine + FormatTree(rootNode, 0);
        }

        /// <summary>
        /// Returns the label's depth, counting the root's children as depth 1. It needs a non-empty
        /// tree and throws when the label is not found.
        /// </summary>
        public int FindDepth(string labelCode)
        {
            if (rootNode.Name == labelCode)
            {
                return depthIndex;
            }

            // Zero marks 'not found', which works because SearchDepth never records a depth below
            // 1.
            depthIndex = 0;
            foreach (TreeNode sublevel in rootNode.Children)
            {
                SearchDepth(labelCode, sublevel, 1);
            }
            if (depthIndex == 0)
            {
                throw new Exception("Couldn't find index in table for Field label " + labelCode);
            }

            return depthIndex;
        }
        /// <summary>
        /// Does not stop at a match, so with duplicate labels the last one visited in depth-first
        /// order sets depthIndex.
        /// </summary>
        private void SearchDepth(string labelCode, TreeNode curLevel, int curIndex)
        {
            if (curLevel.Name == labelCode)
            {
                depthIndex = curIndex;
                return;
            }

            foreach (TreeNode sublevel in curLevel.Children)
            {
                SearchDepth(labelCode, sublevel, curIndex+1);
            }
        }

        private class TreeNode
        {
            public readonly string Name;
            public readonly List<TreeRecord.TreeNode> Children = new List<TreeRecord.TreeNode>();

            public TreeNode(string curLabel)
            {
                Name = curLabel;
            }

            /// <summary>
            /// Builds a node that already has one child, as used for the root pair.
            /// </summary>
            public TreeNode(string curLabel, string sublabel)
            {
                Name = curLabel;
                Children.Add(new TreeRecord.TreeNode(sublabel));
            }
        }
    }
}
