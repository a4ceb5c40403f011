/*
 * Converts between a Telerik RadDocument and a Markdown-like text in both directions. ToMarkdown
 * walks each paragraph's spans and builds the text from them: four spaces for each 24 units of
 * left indent, ** and _ around bold and italic spans, and [text](uri) for hyperlinks. FromMarkdown
 * first rewrites ** markers into tokens and makes one paragraph per line. Each line is then read
 * by a chain of regex passes (bold, then italic, then links), and whatever is left becomes plain
 * spans. Hyperlink numbering and the style list are static fields that each FromMarkdown call
 * resets before any inline is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Model.Styles;
using System.Text.RegularExpressions;

namespace Routing
{
	public static partial class MarkdownConverter
	{
		/// <summary>
		/// Counter for hyperlink annotation IDs; FromMarkdown resets it to 0 and each link adds
		/// one, so the first link of each document gets 1.
		/// </summary>
		private static int cHyperlink = 0;
		/// <summary>
		/// Styles from the latest FromMarkdown call, looked up by link text in ParseLinkedInlines
		/// to choose a hyperlink style.
		/// </summary>
		private static List<EtaRowViewModel> cDocumentStyles;
		/// <summary>
		/// Matches one * or _ on each side of text that neither starts nor ends with a space, or of
		/// a single non-space character; group 1 is the inner text.
		/// </summary>
		private static Regex ItalicRegex = new Regex(@"[*_]{1}([^ *_]+[^\t*_\n]{0,}[^ *_]{1,}|[^ \t*_]{1}?)[*_]{1}", RegexOptions.Compiled);
		private static Regex NewlineRegex = new Regex(@"<br\/>|\\n", RegexOptions.Compiled);
		/// <summary>
		/// Same shape as the italic pattern but with two marker characters on each side, such as
		/// __word__.
		/// </summary>
		private static Regex BoldRegex = new Regex(@"[*_]{2}([^ *_]+[^\t*_\n]{0,}[^ *_]{1,}|[^ \t*_]{1}?)[*_]{2}", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
		private static Regex ItalicInlineRegex = new Regex(@"[*_]{1}([^ *_]+[^\t*_\n]{0,}[^ *_]{1,}|[^ \t*_]{1}?)[*_]{1}", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
		/// <summary>
		/// Matches [text](uri) not preceded by '!'; group 1 is the text, group 2 the URI up to the
		/// first ')'.
		/// </summary>
		private static Regex LinkRegex = new Regex(@"(?<!\!)\[([^\]]*)\]\((.*?)\)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
		private static Regex IndentationRegex = new Regex(@"(\s{4})*(.*)");

		public static string ToMarkdown(this RadDocument self)
		{
			string text = "";

			foreach (Section section in self.Sections)
			{
				foreach (Block blk in section.Blocks)
				{
					Paragraph par = blk as Paragraph;

					// The loop runs while i is below a possibly fractional level count, so 30
					// units (1.25) writes two indents, the same as 48 units.
					double leftIndent = par.LeftIndent / (12 * 2);
					for (int i = 0; i < leftIndent; i++)
					{
						text += "    ";
					}

					foreach (Span span in par.EnumerateChildrenOfType<Span>())
					{
						if (span.StyleName == RadDocumentDefaultStyles.HyperlinkStyleName || span.StyleName == "Hyperlink2")
						{
							// Only a span directly after a HyperlinkRangeStart is written as a
							// link; its text is joined with the text of all following sibling
							// spans.
							HyperlinkRangeStart start = span.PreviousSibling as HyperlinkRangeStart;
							if (start != null)
							{
								string spanText = span.Text;
								Span nextSpan = span.NextSibling as Span;
								while (nextSpan != null)
								{
									spanText += nextSpan.Text;
									nextSpan = nextSpan.NextSibling as Span;
								}

								text += "[" + spanText + "]" + "(" + start.HyperlinkInfo.NavigateUri + ")";
							}

							// Hyperlink-styled spans never get bold or italic markers, whether or
							// not a link was written.
							continue;
						}

						// A bold italic span comes out as **_text_**, with the closing markers in
						// mirrored order.
						if (span.FontWeight.ToString() == "Bold")
						{
							text += "**";
						}

						if (span.FontStyle.ToString() == "Italic")
						{
							text += "_";
						}

						// Zero-width spaces, which FromMarkdown makes from the '`&b' token, turn
						// back into '_', and then single-marker pairs inside the text are stripped
						// down to their inner text.
						text += ItalicRegex.Replace(span.Text.Replace("\u200B", "_"), "$1");

						if (span.FontStyle.ToString() == "Italic")
						{
							text += "_";
						}

						if (span.FontWeight.ToString() == "Bold")
						{
							text += "**";
						}
					}

					// Each block ends with one newline, matching the per-line split in
					// ReadFormattedText.
					text += Environment.NewLine;
				}
			}
			return text;
		}


		internal static RadDocument FromMarkdown(this String text, List<EtaRowViewModel> documentStyles)
		{
			// ParseLinkedInlines reads this static field; the lazy readers run inside the loop
			// below, while it holds this call's list.
			cDocumentStyles = documentStyles;
			// Each ** becomes the token '`&b', so '**x**' becomes '`&bx`&b'; some adjacent token
			// combinations are then turned back into **, and a remaining '****' becomes '&bb',
			// which ParseLinkedInlines swaps for resource text.
			text = text.Replace("**","`&b" ).Replace("`&b&b", "**").Replace("&b`", "**").Replace("****", "&bb");
			cHyperlink = 0;
			RadDocument doc = new RadDocument();

			// A dark red variant of the default hyperlink style, added to the repository so spans
			// made below can refer to it by name.
			StyleDefinition hyperlink2Style = new StyleDefinition();
			hyperlink2Style.Type = StyleType.Character;
			hyperlink2Style.BasedOnName = RadDocumentDefaultStyles.HyperlinkStyleName;
			hyperlink2Style.SpanProperties.ForeColor = System.Windows.Media.Colors.DarkRed;
			hyperlink2Style.SpanProperties.UnderlineColor = System.Windows.Media.Colors.DarkRed;
			hyperlink2Style.Name = "Hyperlink2";

			doc.StyleRepository.Add(hyperlink2Style);

			Section section = new Section();
			doc.Sections.Add(section);
			foreach (var item in ReadFormattedText(text.CleanText()))
			{
				section.Children.Add(item);
			}

			return doc;
		}

		private static string CleanText(this string self)
		{
			return self.Replace("<p>", "");
		}

		private static IEnumerable<Block> ReadFormattedText(string text)
		{
			// Empty entries are dropped, so blank lines give no paragraph; a '\r' before each '\n'
			// stays in the line.
			string[] lines = text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string line in lines)
			{
				var Block = new Paragraph();

				// This pattern can match an empty string, so index 0 always has a match; for eight
				// spaces then 'abc', group 1 has two captures and group 2 is 'abc'.
				MatchCollection indentations = Regex.Matches(line, @"(\s{4})*(.*)");

				string remainingText = line;
				if (indentations.Count > 0)
				{
					// Each repeated capture of Groups[1] is one indentation level of 24 units,
					// and no indentation gives 0.
					Block.LeftIndent = 12 * 2 * indentations[0].Groups[1].Captures.Count;
					remainingText = indentations[0].Groups[2].Value;
				}

				foreach (Inline inline in ReadInlineFormattedText(remainingText))
				{
					Block.Children.Add(inline);
				}

				yield return Block;
			}
		}

		private static IEnumerable<Inline> ReadInlineFormattedText(string text)
		{
			// Bold, then italic, and what is left is read for links and plain text.
			return ReadFormattedInlines(text, ParseLinkedInlines);
		}

		private static IEnumerable<Inline> ReadFormattedInlines(string text, Func<string, IEnumerable<Inline>> fallback)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			return CreateBolds(text, fallback);
		}


		/// <summary>
		/// Yields results in text order: the text before each match goes through process, each
		/// match through processMatch, and the tail after the last match through process. For 'x
		/// __y__ z' with the bold pattern this gives process('x '), the bold inline, then process('
		/// z').
		/// </summary>
		private static IEnumerable<A> Process<A>(string text, Regex regex, Func<Match, A> processMatch, Func<string, IEnumerable<A>> process)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			var matches = regex.Matches(text);

			var lastIndex = 0;
			foreach (Match match in matches)
			{
				if (match.Index > lastIndex)
				{
					var before = text.Substring(lastIndex, match.Index - lastIndex);
					foreach (A a in process(before))
					{
						yield return a;
					}
				}

				yield return processMatch(match);

				lastIndex = match.Index + match.Length;
			}

			if (lastIndex < text.Length)
			{
				string remainingText = text.Substring(lastIndex, text.Length - lastIndex);
				foreach (A match in process(remainingText))
				{
					yield return match;
				}
			}
		}

		private static IEnumerable<Inline> CreateBolds(string text, Func<string, IEnumerable<Inline>> fallback)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// Text outside bold matches is searched for italics, and text outside those goes to
			// fallback, so bold takes precedence where both patterns could match.
			return Process<Inline>(text, BoldRegex, match => CreateBold(match, 1),
				part => Process<Inline>(part, ItalicInlineRegex, match => CreateItalic(match, 1), fallback));
		}

		private static Inline CreateItalic(Match match, int matchGroup)
		{
			if (match == null)
				throw new ArgumentNullException("match");
			// The inner text goes through the whole chain again; CreateFormattedInline then keeps
			// only the first resulting inline.
			return CreateFormattedInline(ReadInlineFormattedText(match.Groups[matchGroup].Value), null, FontStyles.Italic);
		}

		private static Inline CreateBold(Match match, int matchGroup)
		{
			if (match == null)
				throw new ArgumentNullException("match");
			return CreateFormattedInline(ReadInlineFormattedText(match.Groups[matchGroup].Value), FontWeights.Bold, null);
		}

		public static IEnumerable<Inline> ParseLinkedInlines(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// A piece with no link becomes one plain Span after the token replacements; pieces
			// before, between and after links hold no further match, so their recursion ends here.
			if (!LinkRegex.IsMatch(text))
			{
				yield return new Span(text.Replace("**", "_").Replace("`&b", "\u200B").Replace("**", "[").Replace("&bb", ResourceStrings.GetString(32851)));
				yield break;
			}

			var matches = LinkRegex.Matches(text);
			var lastIndex = 0;
			foreach (Match match in matches)
			{
				if (match.Index > lastIndex)
				{
					var before = text.Substring(lastIndex, match.Index - lastIndex);
					foreach (Inline inline in ParseLinkedInlines(before))
					{
						yield return inline;
					}
				}

				// Each link yields a start, a span and an end that share one AnnotationID taken
				// from the counter.
				cHyperlink++;
				HyperlinkRangeStart hyperlink = new HyperlinkRangeStart();
				hyperlink.AnnotationID = cHyperlink;
				hyperlink.HyperlinkInfo = new HyperlinkInfo()
				{
					NavigateUri = match.Groups[2].Value
				};

				string styleName = match.Groups[1].Value;
				var documentStyle = cDocumentStyles.FirstOrDefault(y => y.Name.Equals(styleName));

				yield return hyperlink;

				string componentStyle;
				// Hyperlink2 is used only when the link text names no document style and the URI
				// starts with the resource-given prefix.
				if (documentStyle == null && hyperlink.HyperlinkInfo.NavigateUri.StartsWith(ResourceStrings.GetString(23902)))
				{
					componentStyle = "Hyperlink2";
				}
				else
				{
					componentStyle = RadDocumentDefaultStyles.HyperlinkStyleName;
				}

				Span span;
				// Group 1 is used both as the shown link text and as the style lookup key.
				span = new Span(match.Groups[1].Value);
				span.StyleName = componentStyle;

				yield return span;

				HyperlinkRangeEnd hyperlinkEnd = new HyperlinkRangeEnd();
				hyperlinkEnd.AnnotationID = cHyperlink;

				yield return hyperlinkEnd;

				lastIndex = match.Index + match.Length;
			}

			if (lastIndex < text.Length)
			{
				foreach (Inline inline in ParseLinkedInlines(text.Substring(lastIndex, text.Length - lastIndex)))
				{
					yield return inline;
				}
			}
		}

		private static Inline CreateFormattedInline(IEnumerable<Inline> inlines, FontWeight? weight, FontStyle? style)
		{
			// The first inline is cast to Span, a new span is built from it with its text copied,
			// and only the non-null weight or style is set: CreateBold sets the weight and
			// CreateItalic sets the style.
			Span span = (Span)inlines.First();
			Span newSpan = new Span(span);
			newSpan.Text = span.Text;

			if (style != null) newSpan.FontStyle = style.Value;
			if (weight != null) newSpan.FontWeight = weight.Value;

			return newSpan;
		}
	}
}
