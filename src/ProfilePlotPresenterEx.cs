/*
 * Converts profile plot appearance settings between the live chart appearance interfaces and the
 * stored ProfilePlotData record, and lays stored values back onto a live appearance.
 * AsProfilePlotData copies outward, turning enum values into their names with ToString.
 * AsProfilePlotAppearance builds a fresh appearance from stored data, and InjectStoredData
 * overlays stored data on an existing one; both read those names back with Enum.Parse. Private
 * SetProperties overloads hold the per-field copy lists for series, axes, text blocks and visual
 * ranges, with both directions written out for axes, text and ranges. Series copies locate their
 * targets by GroupName. The rest are small helpers: a DbType to CLR type map, adding a trailing
 * gap to each data table, and a test of whether two path edges join the same pair of nodes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon;
using LANNOLOR.Chart.ProfilePlot.Interface;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.Amelia.DataModule.Services.DataSource;

namespace LANNOLOR.Amelia.Tools.ProfilePlotUI
{
    /// <summary>
    /// Extension and static helpers with no state of their own; every method works only on the
    /// objects passed in.
    /// </summary>
    public static class ProfilePlotPresenterEx
    {
   
        /// <summary>
        /// Only five DbType values are mapped, and DbType.Time maps to DateTime like
        /// DbType.DateTime. Any other value, for example DbType.Int64, throws a plain Exception, so
        /// callers must limit input to these five.
        /// </summary>
        public static Type AsType(this DbType type)
        {
            switch (type)
            {
                case DbType.Double:
                    return typeof(double);
                case DbType.Int32:
                    return typeof(int);
                case DbType.DateTime:
                case DbType.Time:
                    return typeof(DateTime);
                case DbType.String:
                    return typeof(string);
                default:
                    throw new Exception("type is unsupported");
            }
        }

        /// <summary>
        /// The Title and SubTitle blocks are nested object initializers without new, so they set
        /// properties on the objects already held by the new ProfilePlotData. Enum-typed settings
        /// such as SubTitleData and Mode are stored as their names so that the reverse methods can
        /// parse them back.
        /// </summary>
        public static ProfilePlotData AsProfilePlotData(this IProfilePlotAppearance profilePlotAppearance)
        {
            var profilePlotData = new ProfilePlotData
            {
                Title =
                {
                    Visible = profilePlotAppearance.ChartTitle.Visible,
                    Text = profilePlotAppearance.ChartTitle.Text,
                    Color = profilePlotAppearance.ChartTitle.Color,
                    Size = profilePlotAppearance.ChartTitle.Size,
                    Font = profilePlotAppearance.ChartTitle.Font
                },
                TitleAlignment = profilePlotAppearance.TitleAlignment,

                SubTitle =
                {
                    Visible = profilePlotAppearance.ChartSubTitle.Visible,
                    Text = profilePlotAppearance.ChartSubTitle.Text,
                    Color = profilePlotAppearance.ChartSubTitle.Color,
                    Size = profilePlotAppearance.ChartSubTitle.Size,
                    Font = profilePlotAppearance.ChartSubTitle.Font
                },
                SubTitleAlignment = profilePlotAppearance.SubTitleAlignment,
                SubTitleData = profilePlotAppearance.SubTitleData.ToString(),
                ShowLegend = profilePlotAppearance.ShowLegend,
                ShowXAxisTitles = profilePlotAppearance.ShowXAxisTitles,
                ShowXAxisText = profilePlotAppearance.ShowXAxisText,
                Mode = profilePlotAppearance.Mode.ToString(),
                ShowNodeAxis = profilePlotAppearance.ShowNodeAxis,
                ShowNodeLabel = profilePlotAppearance.ShowNodeLabel,
                NodeLabel = profilePlotAppearance.NodeLabel,
                ShowCriticalLevel = profilePlotAppearance.ShowCriticalLevel
            };

            // Series are read from GroupedSeriesAppearances. The reverse paths match stored series
            // to live ones by GroupName, so one stored entry ends up driving every live series in
            // its group.
            foreach (var s in profilePlotAppearance.GroupedSeriesAppearances)
            {
                var seriesData = new SeriesAppearance
                {
                    Name = s.Name,
                    Title = s.Title,
                    GroupName = s.GroupName,
                    TocSource = s.TocSource,
                    TocGroupName = s.TocGroupName,
                    Visible = s.Visible,
                    SourceIndex = s.SourceIndex,
                    DrawingIndex = s.DrawingIndex,
                    Size = s.Size,
                    Color = s.Color,
                    PointStyle = s.PointStyle.ToString(),
                    Width = s.Width,
                    LineColor = s.LineColor,
                    DashStyle = s.DashStyle,
                    ShowMarker = s.ShowMarker,
                    MarkerSize = s.MarkerSize,
                    MarkerColor = s.MarkerColor,
                    MarkerStyle = s.MarkerStyle.ToString()
                };
                // Adds to the Series collection that the new ProfilePlotData already holds, in the
                // order GroupedSeriesAppearances yields them.
                profilePlotData.Series.Add(seriesData);
            }

            // axis x
            SetProperties(profilePlotData.AxisX, profilePlotAppearance.XAxisAppearance);

            // axis y
            SetProperties(profilePlotData.AxisY, profilePlotAppearance.YAxisAppearance);

            // series x axis common
            foreach (var s in profilePlotAppearance.SeriesXAxisCommon)
            {
                // Common x-axis entries keep only Name, Title, IsExtraXAxis and ShowXAxisOnTop;
                // every other SeriesAppearance field stays at its default, and InjectStoredData
                // reads back only these fields, matched by Name.
                var series = new SeriesAppearance
                {
                    Name = s.Name,
                    Title = s.Title,
                    IsExtraXAxis = s.IsExtraXAxis,
                    ShowXAxisOnTop = s.ShowXAxisOnTop
                };

                profilePlotData.SeriesXAxisCommon.Add(series);
            }

            // series x axis extra
            foreach (var series in profilePlotAppearance.SeriesXAxisExtra)
            {
                // Extra x-axis entries carry no ShowXAxisOnTop, unlike the common ones.
                var seriesData = new SeriesAppearance
                {
                    Name = series.Name,
                    Title = series.Title,
                    IsExtraXAxis = series.IsExtraXAxis
                };

                profilePlotData.SeriesXAxisExtra.Add(seriesData);
            }

            foreach (var la in profilePlotAppearance.Labels)
            {
                // ItemType is saved as its name. InjectStoredData restores only labels whose name
                // is "Node" or "Edge" and skips any other.
                profilePlotData.Labels.Add(new Label
                {
                    ItemType = la.ItemType.ToString(),
                    Visible = la.Visible,
                    Name = la.Name,
                    Text = la.Text,
                    Chainage = la.Chainage,
                    ZValue = la.ZValue,
                    Angle = la.Angle,
                    ConnectorAngle = la.ConnectorAngle,
                    ConnectorLength = la.ConnectorLength
                });
            }

            return profilePlotData;
        }

        /// <summary>
        /// Enum.Parse on SubTitleData throws if the stored name does not match a MetaData member,
        /// or is null, while Mode is read leniently below. Labels and the x-axis series lists are
        /// not restored here; InjectStoredData handles those on an existing appearance.
        /// </summary>
        public static IProfilePlotAppearance AsProfilePlotAppearance(this ProfilePlotData profilePlotData)
        {
            var profilePlotAppearance = new LANNOLOR.Chart.ProfilePlot.ProfilePlotAppearance
            {
                ChartTitle =
                {
                    Visible = profilePlotData.Title.Visible,
                    Text = profilePlotData.Title.Text,
                    Font = profilePlotData.Title.Font,
                    Size = profilePlotData.Title.Size,
                    Color = profilePlotData.Title.Color
                },
                TitleAlignment = profilePlotData.TitleAlignment,

                ChartSubTitle =
                {
                    Visible = profilePlotData.SubTitle.Visible,
                    Text = profilePlotData.SubTitle.Text,
                    Font = profilePlotData.SubTitle.Font,
                    Size = profilePlotData.SubTitle.Size,
                    Color = profilePlotData.SubTitle.Color
                },
                SubTitleAlignment = profilePlotData.SubTitleAlignment,

                SubTitleData = (MetaData)Enum.Parse(typeof(MetaData), profilePlotData.SubTitleData),

                ShowLegend = profilePlotData.ShowLegend,
                ShowXAxisTitles = profilePlotData.ShowXAxisTitles,
                ShowXAxisText = profilePlotData.ShowXAxisText
            };

            PlotMode mode;
            // An unrecognised Mode name is ignored, and the appearance keeps the Mode it was
            // created with.
            if (Enum.TryParse(profilePlotData.Mode, out mode))
            {
                profilePlotAppearance.Mode = mode;
            }

            profilePlotAppearance.ShowNodeAxis = profilePlotData.ShowNodeAxis;
            profilePlotAppearance.ShowNodeLabel = profilePlotData.ShowNodeLabel;
            profilePlotAppearance.NodeLabel = profilePlotData.NodeLabel;

            profilePlotAppearance.ShowCriticalLevel = profilePlotData.ShowCriticalLevel;

            foreach (var seriesAppearance in profilePlotData.Series)
            {
                // Each stored series only updates entries already in the new appearance's
                // SeriesAppearances that share its GroupName. Nothing is added, so a series with
                // no group match is dropped.
                SetProperties(profilePlotAppearance.SeriesAppearances, seriesAppearance);
            }

            // axis x
            SetProperties(profilePlotAppearance.XAxisAppearance, profilePlotData.AxisX);

            // axis y
            SetProperties(profilePlotAppearance.YAxisAppearance, profilePlotData.AxisY);

            return profilePlotAppearance;
        }

        /// <summary>
        /// Changes the given appearance in place, in this order: series styles by GroupName, then
        /// labels as annotations, then common and extra x-axis entries by Name. For example, a
        /// stored series with GroupName "A" and Visible false hides every grouped live series in
        /// group A. If two stored series share a GroupName, the later one wins.
        /// </summary>
        public static void InjectStoredData(this IProfilePlotAppearance profilePlotAppearance, ProfilePlotData profilePlotData)
        {
            foreach (var series in profilePlotData.Series)
            {
                // Stored series whose GroupName matches no live grouped series change nothing.
                var grouped = profilePlotAppearance.GroupedSeriesAppearances.Where(s => s.GroupName == series.GroupName);

                foreach (var g in grouped)
                {
                    g.Title = series.Title;
                    g.TocSource = series.TocSource;
                    g.TocGroupName = series.TocGroupName;
                    g.Visible = series.Visible;
                    g.SourceIndex = series.SourceIndex;
                    g.DrawingIndex = series.DrawingIndex;
                    g.Size = series.Size;
                    g.Color = series.Color;
                    // Enum.Parse throws on an unknown or null style name. Fields and groups
                    // already copied before that point stay changed.
                    g.PointStyle = (PointStyle)Enum.Parse(typeof(PointStyle), series.PointStyle);
                    g.Width = series.Width;
                    g.LineColor = series.LineColor;
                    g.DashStyle = series.DashStyle;
                    g.ShowMarker = series.ShowMarker;
                    g.MarkerSize = series.MarkerSize;
                    g.MarkerColor = series.MarkerColor;
                    g.MarkerStyle = (PointStyle)Enum.Parse(typeof(PointStyle), series.MarkerStyle);
                }
            }

            foreach (var lab in profilePlotData.Labels)
            {
                ISeriesAppearance series;
                // Only "Node" and "Edge" labels are restored. In this switch, continue moves the
                // foreach on to the next label, skipping any other ItemType.
                switch (lab.ItemType)
                {
                    case "Node":
                        // First throws InvalidOperationException when no series is named "Node
                        // Id", which ends the whole injection at this label.
                        series = profilePlotAppearance.SeriesAppearances.First(s => s.Name == "Node Id");
                        break;
                    case "Edge":
                        // The same applies here: with no series named "Edge Id", First throws and
                        // the remaining labels and x-axis entries are not applied.
                        series = profilePlotAppearance.SeriesAppearances.First(s => s.Name == "Edge Id");
                        break;
                    default:
                        continue;
                }

                // Annotations are enabled on the target series, then the label is appended with
                // Add. Nothing here clears annotations that are already there.
                series.AllowContainAnnotations = true;
                series.Annotations.Add(new LANNOLOR.Chart.ProfilePlot.Label
                {
                    ItemType = (ItemType)Enum.Parse(typeof(ItemType), lab.ItemType),
                    Visible = lab.Visible,
                    Name = lab.Name,
                    Text = lab.Text,
                    Chainage = lab.Chainage,
                    ZValue = lab.ZValue,
                    Angle = lab.Angle,
                    ConnectorAngle = lab.ConnectorAngle,
                    ConnectorLength = lab.ConnectorLength
                });
            }

            // Stored common x-axis entries are matched to live ones by Name; a stored entry with
            // no live match is skipped.
            if (profilePlotData.SeriesXAxisCommon.Any())
            {
                foreach (var seriesXAxisCommon in profilePlotData.SeriesXAxisCommon)
                {
                    var series =
                        profilePlotAppearance.SeriesXAxisCommon.FirstOrDefault(
                            s => s.Name == seriesXAxisCommon.Name);

                    if (series != null)
                    {
                        series.Title = seriesXAxisCommon.Title;
                        series.IsExtraXAxis = seriesXAxisCommon.IsExtraXAxis;
                        series.ShowXAxisOnTop = seriesXAxisCommon.ShowXAxisOnTop;
                    }
                }
            }

            // This guard tests the live appearance's extra x-axis list, not the stored one. When
            // the live list is empty, the stored extra entries are not looked at.
            if (profilePlotAppearance.SeriesXAxisExtra.Any())
            {
                foreach (var seriesXAxisExtra in profilePlotData.SeriesXAxisExtra)
                {
                    // FirstOrDefault lets stored extra x-axis entries with no live match be
                    // skipped quietly.
                    var series =
                        profilePlotAppearance.SeriesXAxisExtra.FirstOrDefault(
                            s => s.Name == seriesXAxisExtra.Name);

                    if (series != null)
                    {
                        series.Title = seriesXAxisExtra.Title;
                        series.IsExtraXAxis = seriesXAxisExtra.IsExtraXAxis;
                    }
                }
            }
        }

        /// <summary>
        /// Walks every value of the Tables enum and adds a trailing gap ending at positionEnd for
        /// the given id. The zero value, default(Tables), is skipped.
        /// </summary>
        public static void SetTabularDataLast(IProfilePlotDataSource profilePlotDataSource, string id,
            double positionEnd)
        {
            foreach (Tables table in Enum.GetValues(typeof (Tables)))
            {
                if (table == default(Tables))
                    continue;

                profilePlotDataSource.AddExtraDataLastGap(table, id, positionEnd);
            }
        }

        /// <summary>
        /// Returns true when both edges connect the same two nodes, whatever their direction. For
        /// example, A→B with A→B or with B→A gives true, while A→B with A→C gives false.
        /// </summary>
        public static bool IsParallel(EdgeInShortestPath edge1, EdgeInShortestPath edge2)
        {
            // no 2 ends back to back.
            if (edge1.UpstreamNodeMUID == edge2.UpstreamNodeMUID && edge1.DownstreamNodeMUID == edge2.DownstreamNodeMUID)
            {
                return true;
            }
            // two ends are back to back.
            if (edge1.UpstreamNodeMUID == edge2.DownstreamNodeMUID && edge1.DownstreamNodeMUID == edge2.UpstreamNodeMUID)
            {
                return true;
            }

            return false;
        }

        #region SetProperties Series Appearance

        /// <summary>
        /// Applies one stored series' styling to every target whose GroupName matches; PointStyle
        /// and MarkerStyle names are parsed back and throw if unknown. Extension syntax is
        /// declared, but the callers pass the list as an ordinary argument.
        /// </summary>
        private static void SetProperties(this IList<ISeriesAppearance> target, SeriesAppearance source)
        {
            var grouped = target.Where(s => s.GroupName == source.GroupName);

            foreach (var series in grouped)
            {
                series.Title = source.Title;
                series.TocSource = source.TocSource;
                series.TocGroupName = source.TocGroupName;
                series.Visible = source.Visible;
                series.SourceIndex = source.SourceIndex;
                series.DrawingIndex = source.DrawingIndex;
                series.Size = source.Size;
                series.Color = source.Color;
                series.PointStyle = (PointStyle)Enum.Parse(typeof(PointStyle), source.PointStyle);
                series.Width = source.Width;
                series.LineColor = source.LineColor;
                series.DashStyle = source.DashStyle;
                series.ShowMarker = source.ShowMarker;
                series.MarkerSize = source.MarkerSize;
                series.MarkerColor = source.MarkerColor;
                series.MarkerStyle = (PointStyle)Enum.Parse(typeof(PointStyle), source.MarkerStyle);
            }
        }

        #endregion

        #region SetProperties XAxis

        /// <summary>
        /// Copies stored axis data onto a live axis. The nested title, unit and label blocks and
        /// the visual range go through the overloads below, picked by their static types, so every
        /// nested field is covered as well.
        /// </summary>
        private static void SetProperties(this IAxisAppearance target, Axis source)
        {
            target.Width = source.Width;
            target.Color = source.Color;

            SetProperties(target.Title, source.Title);
            SetProperties(target.Unit, source.Unit);

            target.TitleAlignment = source.TitleAlignment;

            SetProperties(target.Label, source.Label);

            target.TickmarkVisible = source.TickmarkVisible;
            target.TickmarkLength = source.TickmarkLength;
            target.GridVisible = source.GridVisible;
            target.GridColor = source.GridColor;
            target.GridWidth = source.GridWidth;
            target.GridStyle = source.GridStyle;
            target.AutoSpace = source.AutoSpace;
            target.SpaceDistance = source.SpaceDistance;
            SetProperties(target.VisualRange, source.VisualRange);
            // NumericFormat comes back from its stored name; an unknown or null name makes
            // Enum.Parse throw after the earlier axis fields have already been set.
            target.NumericFormat = (NumericFormat)Enum.Parse(typeof(NumericFormat), source.NumericFormat);
            target.DecimalPlaces = source.DecimalPlaces;
        }

        /// <summary>
        /// Mirrors the overload above in the opposite direction, with the same field list and
        /// order, storing NumericFormat as its name.
        /// </summary>
        private static void SetProperties(this Axis target, IAxisAppearance source)
        {
            target.Width = source.Width;
            target.Color = source.Color;

            SetProperties(target.Title, source.Title);
            SetProperties(target.Unit, source.Unit);

            target.TitleAlignment = source.TitleAlignment;

            SetProperties(target.Label, source.Label);

            target.TickmarkVisible = source.TickmarkVisible;
            target.TickmarkLength = source.TickmarkLength;
            target.GridVisible = source.GridVisible;
            target.GridColor = source.GridColor;
            target.GridWidth = source.GridWidth;
            target.GridStyle = source.GridStyle;
            target.AutoSpace = source.AutoSpace;
            target.SpaceDistance = source.SpaceDistance;
            SetProperties(target.VisualRange, source.VisualRange);
            target.NumericFormat = source.NumericFormat.ToString();
            target.DecimalPlaces = source.DecimalPlaces;
        }

        #endregion

        #region SetProperties TextBase

        /// <summary>
        /// Copies the five shared text fields (Visible, Text, Font, Size, Color) from stored data
        /// onto a live text element.
        /// </summary>
        private static void SetProperties(this IText target, TextBase source)
        {
            target.Visible = source.Visible;
            target.Text = source.Text;
            target.Font = source.Font;
            target.Size = source.Size;
            target.Color = source.Color;
        }

        /// <summary>
        /// Copies the same five text fields from a live text element into stored data.
        /// </summary>
        private static void SetProperties(this TextBase target, IText source)
        {
            target.Visible = source.Visible;
            target.Text = source.Text;
            target.Font = source.Font;
            target.Size = source.Size;
            target.Color = source.Color;
        }

        #endregion

        #region SetProperties Visual Range

        /// <summary>
        /// Copies all six range fields from stored data onto a live range. Min and Max are passed
        /// through as given, with no check against each other or against Auto.
        /// </summary>
        private static void SetProperties(this IVisualRange target, Range source)
        {
            target.Auto = source.Auto;
            target.PanOutsideRange = source.PanOutsideRange;
            target.Min = source.Min;
            target.Max = source.Max;
            target.RatioEnabled = source.RatioEnabled;
            target.Ratio = source.Ratio;
        }

        /// <summary>
        /// Copies the same six range fields from a live range into stored data.
        /// </summary>
        private static void SetProperties(this Range target, IVisualRange source)
        {
            target.Auto = source.Auto;
            target.PanOutsideRange = source.PanOutsideRange;
            target.Min = source.Min;
            target.Max = source.Max;
            target.RatioEnabled = source.RatioEnabled;
            target.Ratio = source.Ratio;
        }

        #endregion
    }
}
