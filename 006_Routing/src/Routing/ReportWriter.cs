/*
 * Builds a plain-text report for a ChainAnalyzer's dataset in one StringBuilder. It writes the
 * dataset header, then identifying, dating and extent fields, element counts and check statuses
 * with stored and computed checksums. After that come each shape record and each feature with
 * running 1-based ordinals, and a closing line with both totals. Dataset fields are read through a
 * DelegatingView built on the analyzer, and the map from MessageCatalog is handed to each
 * feature's text. The optional mode picks the heading: Default prints a fixed line, otherwise the
 * upper-cased provider key selects one of three layouts; verbose widens header, record and feature
 * text and adds separator lines.
 */
namespace Routing {
    using Routing;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    
    
    internal static class ReportWriter {
        
        /// <summary>
        /// Passes no mode, so features get an empty message map and the heading is chosen from the
        /// provider key.
        /// </summary>
        public static string Render(ChainAnalyzer analyzer, bool verbose) {
            return Render(analyzer, default(DefaultOnly?), verbose);
        }
        
        public static string Render(ChainAnalyzer analyzer, DefaultOnly? mode, bool verbose) {
            StringBuilder builder = new StringBuilder();
            Render(builder, analyzer, mode, verbose);
            return builder.ToString();
        }
        
        /// <summary>
        /// Appends to the given builder and returns its whole content, so any text already in the
        /// builder is part of the result.
        /// </summary>
        private static string Render(StringBuilder builder, ChainAnalyzer analyzer, DefaultOnly? mode, bool verbose) {
            builder.Append(analyzer.Dataset.Header.ToText(verbose));
            DelegatingView view = new DelegatingView(analyzer);
            // A mode other than Default throws here; the header already appended is lost with the
            // local builder, so no partial report is returned.
            global::System.Collections.Generic.IReadOnlyDictionary<uint, string> messages = MessageCatalog.ToOptionalMap(mode);
            builder.Append(Environment.NewLine);
            builder.Append((ResourceStrings.GetString(153740) + Environment.NewLine));
            // In Default mode the provider key is never read and the dataset name, provider and
            // version lines are omitted.
            if ((mode.HasValue && (mode.Value == DefaultOnly.Default))) {
                builder.AppendLine(ResourceStrings.GetString(153811));
            }
            else {
                // The key is upper-cased and then compared against two resource strings; any other
                // key falls through to the last layout.
                string providerKey = view.Provider.Key.ToUpper();
                if ((providerKey == ResourceStrings.GetString(52878))) {
                    builder.Append((ResourceStrings.GetString(154032) 
                                    + (view.Label 
                                    + (ResourceStrings.GetString(154123) + Environment.NewLine))));
                    builder.Append(ResourceStrings.GetString(154128));
                    builder.Append((view.Dataset.Name 
                                    + (ResourceStrings.GetString(154159) 
                                    + (view.Dataset.Provider.Key + (ResourceStrings.GetString(5823) + (view.Dataset.Version + ResourceStrings.GetString(5823)))))));
                }
                else if ((providerKey == ResourceStrings.GetString(150345))) {
                    // Only this layout also prints view.Scope ahead of the label.
                    builder.Append((ResourceStrings.GetString(154172) 
                                    + (view.Scope 
                                    + (ResourceStrings.GetString(154245) 
                                    + (view.Label 
                                    + (ResourceStrings.GetString(154123) + Environment.NewLine))))));
                    builder.Append(ResourceStrings.GetString(154128));
                    builder.Append((view.Dataset.Name 
                                + (ResourceStrings.GetString(5823) 
                                + (view.Dataset.Provider.Key 
                                + (ResourceStrings.GetString(5823) 
                                + (view.Dataset.Version + ResourceStrings.GetString(5823)))))));
                }
                else {
                    builder.Append((ResourceStrings.GetString(154266) 
                                    + (view.Label 
                                    + (ResourceStrings.GetString(154123) + Environment.NewLine))));
                    builder.Append(ResourceStrings.GetString(154128));
                    // Same fields as the other layouts, with a different separator between name
                    // and provider key.
                    builder.Append((view.Dataset.Name 
                                + (ResourceStrings.GetString(154345) 
                                + (view.Dataset.Provider.Key 
                                + (ResourceStrings.GetString(5823) 
                                + (view.Dataset.Version + ResourceStrings.GetString(5823)))))));
                }
            }
            // Both dates are read with .Value, so each must be set; an empty nullable throws
            // InvalidOperationException and ends the report. The invariant culture keeps the date
            // text the same on every machine locale.
            builder.Append((ResourceStrings.GetString(154358) 
                        + (view.Edition 
                        + (ResourceStrings.GetString(154377) 
                        + (view.Update 
                        + (ResourceStrings.GetString(154398) 
                        + (view.IssueDate.Value.ToString(ResourceStrings.GetString(69955), global::System.Globalization.CultureInfo.InvariantCulture) 
                        + (ResourceStrings.GetString(154377) 
                        + (view.UpdateDate.Value.ToString(ResourceStrings.GetString(69955), global::System.Globalization.CultureInfo.InvariantCulture) 
                        + (ResourceStrings.GetString(2283) + Environment.NewLine))))))))));
            // Start, end and step of the extent are written on one line.
            builder.Append((ResourceStrings.GetString(154417) 
                        + (view.Extent.Start 
                        + (ResourceStrings.GetString(154450) 
                        + (view.Extent.End 
                        + (ResourceStrings.GetString(154481) 
                        + (view.Extent.Step 
                        + (ResourceStrings.GetString(2283) + Environment.NewLine))))))));
            // The description is read from analyzer.Dataset directly rather than through the view.
            builder.Append((ResourceStrings.GetString(154512) + (analyzer.Dataset.Description + Environment.NewLine)));
            builder.Append((ResourceStrings.GetString(154533) 
                        + (view.Producer 
                        + (ResourceStrings.GetString(154574) 
                        + (view.Agency + Environment.NewLine)))));
            // The eight counts are appended back to back with no newline between them; the label
            // strings supply the separation, and the line after the last count closes the block.
            builder.Append((ResourceStrings.GetString(154591) + view.PointCount));
            builder.Append((ResourceStrings.GetString(154634) + view.LineCount));
            builder.Append((ResourceStrings.GetString(154667) + view.AreaCount));
            builder.Append((ResourceStrings.GetString(154682) + view.NodeCount));
            builder.Append((ResourceStrings.GetString(154711) + view.EdgeCount));
            builder.Append((ResourceStrings.GetString(154746) + view.FaceCount));
            builder.Append((ResourceStrings.GetString(154783) + view.ObjectCount));
            builder.Append((ResourceStrings.GetString(154800) + view.RecordCount));
            builder.Append((ResourceStrings.GetString(5823) + (Environment.NewLine + Environment.NewLine)));
            builder.Append((ResourceStrings.GetString(154817) 
                        + (Environment.NewLine 
                        + (ResourceStrings.GetString(154890) 
                        + (string.Format(ResourceStrings.GetString(154897), view.Settings.Mode) + Environment.NewLine)))));
            // Each status is written as its numeric code followed by its key text; the same
            // pattern repeats for signature, certificate and structure below.
            builder.Append((ResourceStrings.GetString(154912) 
                        + (view.IntegrityStatus.Code 
                        + (ResourceStrings.GetString(21617) 
                        + (view.IntegrityStatus.Key 
                        + (ResourceStrings.GetString(15645) + Environment.NewLine))))));
            // Stored and computed checksums use the same format string, so the two lines can be
            // compared directly.
            builder.Append((ResourceStrings.GetString(154947) + (view.StoredChecksum.ToString(ResourceStrings.GetString(100724)) + Environment.NewLine)));
            builder.Append((ResourceStrings.GetString(154990) + (view.ComputedChecksum.ToString(ResourceStrings.GetString(100724)) + Environment.NewLine)));
            builder.Append((ResourceStrings.GetString(155061) 
                        + (view.SignatureStatus.Code 
                        + (ResourceStrings.GetString(21617) 
                        + (view.SignatureStatus.Key 
                        + (ResourceStrings.GetString(15645) + Environment.NewLine))))));
            builder.Append((ResourceStrings.GetString(155114) 
                        + (view.CertificateStatus.Code 
                        + (ResourceStrings.GetString(21617) 
                        + (view.CertificateStatus.Key 
                        + (ResourceStrings.GetString(15645) + Environment.NewLine))))));
            builder.Append((ResourceStrings.GetString(155143) 
                        + (view.StructureStatus.Code 
                        + (ResourceStrings.GetString(21617) 
                        + (view.StructureStatus.Key 
                        + (ResourceStrings.GetString(15645) + Environment.NewLine))))));
            builder.Append(Environment.NewLine);
            if (verbose) {
                builder.AppendLine(ResourceStrings.GetString(100436));
                builder.Append(Environment.NewLine);
            }
            // The counter is incremented before the ordinal is written, so numbering starts at 1;
            // with three records the labels read 1, 2, 3 and recordCount ends at 3 for the totals
            // line.
            int recordCount = 0;
            foreach (ShapeRecord record in view.GetRecords()) {
                recordCount = (recordCount + 1);
                builder.Append(((recordCount 
                                + (ResourceStrings.GetString(155174) + Environment.NewLine))));
                builder.Append(record.Serialize(verbose));
                builder.Append(Environment.NewLine);
                if (verbose) {
                    builder.AppendLine(ResourceStrings.GetString(100436));
                    builder.Append(Environment.NewLine);
                }
            }
            int featureCount = 0;
            // Each feature receives the message map; it is empty unless mode was Default.
            foreach (Feature feature in view.GetEntries()) {
                featureCount = (featureCount + 1);
                builder.Append(((featureCount 
                                + (ResourceStrings.GetString(155203) + Environment.NewLine))));
                builder.Append(feature.ToText(verbose, messages));
                builder.Append(Environment.NewLine);
                if (verbose) {
                    builder.AppendLine(ResourceStrings.GetString(100436));
                    builder.Append(Environment.NewLine);
                }
            }
            // Totals are the counts of items actually enumerated above; if both sequences are
            // empty this prints 0 and 0.
            builder.AppendFormat(ResourceStrings.GetString(155234), recordCount, featureCount);
            builder.AppendLine();
            return builder.ToString();
        }
    }
}
