/*
 * Computes the DiffEdit records that turn a source XML document into a target document, walking
 * both trees in parallel from their root elements. Each element pair goes through CompareChildren,
 * which takes one of three routes: a text comparison when neither side has element children, keyed
 * matching through MatchChildren when all children on both sides share one name, and
 * name-and-position matching otherwise. A single DiffPath is shared by the whole walk; it is
 * pushed before descending into a child and popped afterwards, so each edit is built from the path
 * of the element it concerns. When a node's edits are too many for its number of target children,
 * one ChildMismatchEdit for the whole target element replaces them. Keys for matching repeated
 * children come from per-name mappings registered with AddKeyMapping, or from the attributes and
 * child elements of the first source child.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Routing
{
    internal class XmlDiffer: XmlDifferBase
    {
        /// <summary>
        /// Maps an element name to an XPath key expression that FindKeys offers first for repeated
        /// children of that name, but only if the key turns out unique on both sides.
        /// </summary>
        private Dictionary<string, string> keyMappings = new Dictionary<string, string>();

        public XmlDiffer(XmlDocument source, XmlDocument target)
            : base(source, target)
        {
        }

        public void AddKeyMapping(string elementName, string keyExpression)
        {
            // Dictionary.Add throws ArgumentException when the same element name is mapped twice,
            // so each name holds one key expression.
            keyMappings.Add(elementName, keyExpression);
        }

        internal override IEnumerable<DiffEdit> GetEdits()
        {
            // The path starts at the source root name, and the target root is taken as its
            // counterpart without comparing names. The returned sequence is lazy, so no comparison
            // runs until it is enumerated.
            DiffPath path = new DiffPath();
            path.Push(Source.DocumentElement.Name);
            return CompareElements(path, Source.DocumentElement, Target.DocumentElement);
        }

        private bool IsLeaf(XmlElement element)
        {
            // Only element children count, so an element holding just text, comments or whitespace
            // is a leaf.
            return !element.ChildNodes.OfType<XmlElement>().Any();
        }

        private IEnumerable<DiffEdit> CompareElements(DiffPath path, XmlElement source, XmlElement target)
        {
            foreach (DiffEdit edit in CompareChildren(path, source, target))
            {
                yield return edit;
            }
        }

        private IEnumerable<DiffEdit> CompareAttributes(DiffPath path, XmlElement source, XmlElement target)
        {
            // Attributes are keyed by qualified name, so a prefix difference counts as a different
            // attribute.
            Dictionary<string, XmlAttribute> sourceAttributes = source.Attributes.OfType<XmlAttribute>().
                ToDictionary((XmlAttribute attribute) => attribute.Name);
            Dictionary<string, XmlAttribute> targetAttributes = target.Attributes.OfType<XmlAttribute>().
                ToDictionary((XmlAttribute attribute) => attribute.Name);
            List<XmlAttribute> changed = new List<XmlAttribute>();
            List<XmlAttribute> removed = new List<XmlAttribute>();
            foreach (KeyValuePair<string, XmlAttribute> item in sourceAttributes.ToList())
            {
                string key = item.Key;
                string sourceValue = item.Value.Value;
                XmlAttribute value;
                // A source attribute missing from the target goes to removed. A matched one is
                // deleted from targetAttributes, so afterwards that dictionary holds only the
                // attributes that are new in the target.
                if (!targetAttributes.TryGetValue(item.Key, out value))
                {
                    removed.Add(item.Value);
                }
                else
                {
                    if (value.Value != sourceValue)
                    {
                        // The target's attribute is recorded, so the edit carries the new value.
                        changed.Add(value);
                    }
                    targetAttributes.Remove(key);
                }
            }
            // Example: source a="1" b="2" against target a="3" c="4" gives changed = [target a,
            // target c] and removed = [source b].
            foreach (KeyValuePair<string, XmlAttribute> keyValuePair in targetAttributes.ToList())
            {
                changed.Add(keyValuePair.Value);
            }
            if (changed.Any())
            {
                yield return new AttributeChangeEdit(path.CreateFactory(), changed);
            }
            if (removed.Any())
            {
                // Attributes present only in the source are passed to an AttributeInsertEdit,
                // separate from the AttributeChangeEdit; either edit is skipped when its list is
                // empty.
                yield return new AttributeInsertEdit(path.CreateFactory(), removed.ToArray<XmlAttribute>());
            }
        }

        private IEnumerable<DiffEdit> CompareChildren(DiffPath path, XmlElement source, XmlElement target)
        {
            List<XmlElement> sourceChildren = source.ChildNodes.OfType<XmlElement>().ToList<XmlElement>();
            List<XmlElement> targetChildren = target.ChildNodes.OfType<XmlElement>().ToList<XmlElement>();
            // Text is compared only when both sides lack element children. If only the source has
            // none, control falls through, so the target's children are handled below.
            if (sourceChildren.Count == 0)
            {
                if (targetChildren.Count == 0)
                {
                    foreach (DiffEdit edit in CompareText(path, source, target))
                    {
                        yield return edit;
                    }
                    yield break;
                }
            }
            Dictionary<string, List<XmlElement>> sourceGroups = sourceChildren.GroupBy((XmlElement element) => element.Name).ToDictionary((IGrouping<string, XmlElement> group) => group.Key,
                (IGrouping<string, XmlElement> group) => group.ToList<XmlElement>());
            Dictionary<string, List<XmlElement>> targetGroups = targetChildren.GroupBy((XmlElement element) => element.Name).ToDictionary((IGrouping<string, XmlElement> group) => group.Key,
                (IGrouping<string, XmlElement> group) => group.ToList<XmlElement>());
            if (sourceGroups.Count <= 1 && targetGroups.Count <= 1)
            {
                // True when every child on both sides has the same name, including when one side
                // is empty, e.g. source <a/><a/> against a target with no children; such lists go
                // to keyed matching.
                if (sourceGroups.Keys.Concat(targetGroups.Keys).Distinct().Count() == 1)
                {
                    foreach (DiffEdit edit in CompareAttributes(path, source, target))
                    {
                        yield return edit;
                    }
                    foreach (DiffEdit edit in MatchChildren(path, sourceChildren, targetChildren, target))
                    {
                        yield return edit;
                    }
                    yield break;
                }
            }

            // Mixed names: each source child is matched by name, plus its 1-based index within its
            // name group when that group has more than one member.
            List<DiffEdit> moves = new List<DiffEdit>();
            List<DiffEdit> inserts = new List<DiffEdit>();
            List<DiffEdit> childEdits = new List<DiffEdit>();
            foreach (KeyValuePair<string, List<XmlElement>> group in sourceGroups)
            {
                // A lone element gets a step with no predicate, and a repeated one gets its
                // position, e.g. the second <b> becomes step b with index 2.
                IEnumerable<PathStep> steps = group.Value.Count != 1
                    ? group.Value.Select((XmlElement element, int index) => new PathStep(element.Name, new string[] { (index + 1).ToString() }))
                    : group.Value.Select((XmlElement element) => new PathStep(element.Name, new string[0]));
                foreach (PathStep step in steps)
                {
                    path.Push(step);
                    // When no target child has this name, one InsertEdit for the whole name group
                    // is recorded and break skips the rest of the group. The step is popped first,
                    // so the edit's path ends in a bare name step rather than the indexed one.
                    if (!targetGroups.ContainsKey(step.NodeName))
                    {
                        path.Pop();
                        inserts.Add(new InsertEdit(path.CreateFactory().Append(new PathStep(step.NodeName))));
                        break;
                    }
                    List<XmlElement> remainingTargets = targetGroups[step.NodeName];
                    // The same step is looked up under both parents, so a source child pairs with
                    // the target child that has the same name and position.
                    XmlElement targetChild = target.SelectSingleNode(step.ToString()) as XmlElement;
                    if (targetChild == null)
                    {
                        // This insert is recorded at the full child path, index included, before
                        // popping.
                        inserts.Add(new InsertEdit(path.CreateFactory()));
                        path.Pop();
                        continue;
                    }
                    // Nested edits are drained while this step is still pushed, so they are built
                    // against the child's path; popping earlier would give them the parent's path.
                    foreach (DiffEdit edit in CompareElements(path, source.SelectSingleNode(step.ToString()) as XmlElement, targetChild))
                    {
                        childEdits.Add(edit);
                    }
                    // Removing the matched child from the list held in targetGroups leaves only
                    // unmatched target children there for the move pass below.
                    remainingTargets.Remove(targetChild);
                    path.Pop();
                }
            }
            // Each unmatched target child becomes a NodeMoveEdit at the parent path carrying its
            // preceding sibling node, which may be text or whitespace; a first child gets
            // Unchanged and a null sibling.
            foreach (XmlElement element in targetGroups.SelectMany(group => group.Value))
            {
                XmlNode previousSibling = element.PreviousSibling;
                if (previousSibling == null)
                {
                    moves.Add(new NodeMoveEdit(path.CreateFactory(), element, NodeMoveEdit.MoveKind.Unchanged, null));
                }
                else
                {
                    // The kind is Moved unless the previous sibling is the same node as the next
                    // sibling.
                    NodeMoveEdit.MoveKind moveKind = previousSibling != element.NextSibling ? NodeMoveEdit.MoveKind.Moved : NodeMoveEdit.MoveKind.Unchanged;
                    moves.Add(new NodeMoveEdit(path.CreateFactory(), element, moveKind, previousSibling));
                }
            }
            // When inserts plus unmatched targets outnumber the target's element children, one
            // ChildMismatchEdit replaces all per-child edits; e.g. 2 target children with 2
            // inserts and 1 move give 3 > 2.
            if (moves.Count + inserts.Count > targetChildren.Count)
            {
                yield return new ChildMismatchEdit(path.CreateFactory(), target);
                yield break;
            }
            else
            {
                foreach (DiffEdit edit in CompareAttributes(path, source, target))
                {
                    yield return edit;
                }
            }
            // Output order is attribute edits, then nested child edits, then inserts, then moves.
            foreach (DiffEdit edit in childEdits)
            {
                yield return edit;
            }
            foreach (DiffEdit edit in inserts)
            {
                yield return edit;
            }
            foreach (DiffEdit edit in moves)
            {
                yield return edit;
            }
            yield break;
        }

        private IEnumerable<Tuple<string, XmlElement>> LabelElements(string key, List<XmlElement> elements)
        {
            int position = 1;
            XPathExpression expression = null;
            foreach (XmlElement xmlElement in elements)
            {
                // "|" is the marker ChooseKey returns when no key was found, and it selects
                // positional labels.
                if (key == "|")
                {
                    int index = position;
                    position = index + 1;
                    // Positions count from 1 in list order, e.g. the third element gets
                    // "[position() = 3]".
                    string label = string.Format("[position() = {0}]", (object) index);
                    yield return Tuple.Create<string, XmlElement>(label, xmlElement);
                }
                else
                {
                    // The key is compiled once, on the first element, and reused for the rest.
                    if (expression == null)
                        expression = XPathExpression.Compile(key);
                    string keyValue = EvaluateKey(expression, xmlElement);
                    // Key and value are joined without quotes, e.g. key "@id" with value 7 gives
                    // "[@id=7]".
                    yield return Tuple.Create<string, XmlElement>(string.Format("[{0}={1}]", (object) key, (object) keyValue), xmlElement);
                }
            }
        }

        private IEnumerable<DiffEdit> MatchChildren(DiffPath path, List<XmlElement> sourceChildren, List<XmlElement> targetChildren, XmlElement target)
        {
            string key = ChooseKey(sourceChildren, targetChildren);
            // ToDictionary throws on a repeated label. Labels are distinct here because positions
            // never repeat and any key is chosen only after IsUniqueKey has checked both lists.
            Dictionary<string, XmlElement> sourceByLabel = LabelElements(key, sourceChildren).ToDictionary(item => item.Item1, item => item.Item2);
            Dictionary<string, XmlElement> targetByLabel = LabelElements(key, targetChildren).ToDictionary(item => item.Item1, item => item.Item2);
            // A copy of the target labels; matched labels are removed from it, leaving the targets
            // no source child claimed.
            Dictionary<string, XmlElement> unmatchedTargets = targetByLabel.ToDictionary(item => item.Key, item => item.Value);
            List<DiffEdit> childEdits = new List<DiffEdit>();
            List<DiffEdit> inserts = new List<DiffEdit>();
            List<DiffEdit> moves = new List<DiffEdit>();
            foreach (KeyValuePair<string, XmlElement> pair in sourceByLabel)
            {
                // The label is pushed as the step's predicate, so nested edits and inserts point
                // at that keyed or positional child.
                path.Push(pair.Value.Name, new string[] { pair.Key });
                if (!targetByLabel.ContainsKey(pair.Key))
                {
                    inserts.Add(new InsertEdit(path.CreateFactory()));
                }
                else
                {
                    XmlElement match = targetByLabel[pair.Key];
                    unmatchedTargets.Remove(pair.Key);
                    foreach (DiffEdit edit in CompareElements(path, pair.Value, match))
                    {
                        childEdits.Add(edit);
                    }
                }
                path.Pop();
            }
            foreach (KeyValuePair<string, XmlElement> pair in unmatchedTargets)
            {
                XmlElement element = pair.Value;
                XmlNode previousSibling = element.PreviousSibling;
                if (previousSibling == null)
                {
                    moves.Add(new NodeMoveEdit(path.CreateFactory(), element, NodeMoveEdit.MoveKind.Unchanged, null));
                }
                else
                {
                    // Unlike CompareChildren, every unmatched child that has a preceding sibling
                    // is marked Moved here.
                    moves.Add(new NodeMoveEdit(path.CreateFactory(), element, NodeMoveEdit.MoveKind.Moved, previousSibling));
                }
            }
            // Here the test uses >= and also counts nested edits; e.g. 3 target children with 1
            // insert, 1 move and 1 nested edit give 3 >= 3 and collapse into one
            // ChildMismatchEdit. A target with no element children always collapses, since 0 >= 0.
            if (moves.Count + inserts.Count + childEdits.Count >= targetChildren.Count)
            {
                yield return new ChildMismatchEdit(path.CreateFactory(), target);
            }
            else
            {
                foreach (DiffEdit edit in childEdits)
                {
                    yield return edit;
                }
                foreach (DiffEdit edit in inserts)
                {
                    yield return edit;
                }
                foreach (DiffEdit edit in moves)
                {
                    yield return edit;
                }
            }
        }

        private bool IsUniqueKey(IEnumerable<XmlElement> elements, string key)
        {
            SortedSet<string> seenValues = new SortedSet<string>();
            XPathExpression expression = XPathExpression.Compile(key);
            foreach (XmlElement element in elements)
            {
                string value = EvaluateKey(expression, element);
                // A null or empty value, a value over 15 characters or a repeated value rejects
                // the key; an empty list passes.
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }
                if (value.Length > 15)
                    return false;
                if (seenValues.Contains(value))
                {
                    return false;
                }
                seenValues.Add(value);
            }
            return true;
        }

        private string EvaluateKey(XPathExpression expression, XmlElement element)
        {
            // The element is the context node, so a relative key such as "@id" reads that
            // element's own attribute.
            object value = element.CreateNavigator().Evaluate(expression);
            if (value == null)
            {
                return null;
            }
            string result = null;
            switch(expression.ReturnType)
            {
                case XPathResultType.NodeSet:
                    // For a node set only the first node counts, through its string value; an
                    // empty set leaves the result null.
                    XPathNavigator navigator = ((XPathNodeIterator)value).OfType<XPathNavigator>().FirstOrDefault();
                    if (navigator != null)
                    {
                        result = string.Format(CultureInfo.InvariantCulture, "{0}", navigator);
                    }
                    break;
                case XPathResultType.Number:
                    // The invariant culture keeps '.' as the decimal point, e.g. 2.5 gives "2.5".
                    result = string.Format(CultureInfo.InvariantCulture, "{0}", (double)value);
                    break;
                case XPathResultType.String:
                    result = string.Format(CultureInfo.InvariantCulture, "{0}", (string)value);
                    break;
                default:
                    // Any other return type, such as the Boolean of a key like "@a=1", throws
                    // InvalidOperationException.
                    throw new InvalidOperationException();
            }
            return result;
        }

        private IEnumerable<string> FindKeys(IList<XmlElement> sourceElements, IList<XmlElement> targetElements)
        {
            if (!sourceElements.Any())
            {
                yield break;
            }
            string mappedKey;
            // A mapped key for this element name is offered first if it is unique on both sides;
            // otherwise only the candidates below are tried.
            if (keyMappings.TryGetValue(sourceElements[0].Name, out mappedKey))
            {
                if (this.IsUniqueKey(sourceElements, mappedKey) && this.IsUniqueKey(targetElements, mappedKey))
                {
                    yield return mappedKey;
                }
            }
            XmlElement first = sourceElements[0];

            // Candidates come only from the first source element: each attribute as "@name" and
            // each child element as "name". Lists are tried in that order, and the first one
            // unique on both sides wins.
            IEnumerable<string> candidates = first.Attributes.OfType<XmlAttribute>().Select(attribute => "@" + attribute.Name).Concat(first.ChildNodes.OfType<XmlElement>().Select(child => child.Name));
            foreach (string key in candidates)
            {
                if (this.IsUniqueKey(sourceElements, key))
                {
                    if (this.IsUniqueKey(targetElements, key))
                    {
                        yield return key;
                    }
                }
            }

        }

        private string ChooseKey(IEnumerable<XmlElement> sourceElements, IEnumerable<XmlElement> targetElements)
        {
            List<XmlElement> sourceList = sourceElements.ToList<XmlElement>();
            List<XmlElement> targetList = targetElements.ToList<XmlElement>();
            // Key search runs only with at least 5 children in total; e.g. 2 source plus 2 target
            // children are labelled by position.
            if (sourceList.Count + targetList.Count >= 5)
            {
                string key = FindKeys(sourceList, targetList).FirstOrDefault();
                if (key != null)
                {
                    return key;
                }
            }
            return "|";
        }

        private IEnumerable<DiffEdit> CompareText(DiffPath path, XmlElement source, XmlElement target)
        {
            // InnerText includes all descendant text. A difference yields a single
            // ChildMismatchEdit and skips the attribute comparison.
            if (source.InnerText != target.InnerText)
                yield return new ChildMismatchEdit(path.CreateFactory(), target);
            else
            {
                foreach (DiffEdit edit in CompareAttributes(path, source, target))
                {
                    yield return edit;
                }
            }
        }
    }
}
