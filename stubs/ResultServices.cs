// Stand-in for the host's result services (LANNOLOR.ResultPresenter.ResultDataService, the
// result view's tree events). The host's binary result format can't be read here: this
// stand-in reads a plain text result file of its own (see example/results.txt), one entry a
// line, '#' starting a comment:
//   time 2026-01-01T00:00:00              a time step (ISO 8601)
//   itemset WaterLevel N1 N2 N3           an item set: its name, then the MUIDs it has values for
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;

namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    public interface IResultDataset
    {
        DateTime[] GetDateTimes(bool sorted);

        IList<TsItemSet> GetTsItemSet();
    }

    public interface IResultManagerService
    {
        /// <summary>The result files open in the host, in a list of the caller's own.</summary>
        IList<TsFileProperties> GetAllTsFilesOpened();
    }
}

namespace LANNOLOR.ResultPresenter.ResultDataService
{
    public class TsItemSet
    {
        public string Name { get; set; }

        public List<string> Muids { get; set; }
    }

    public class TsFileProperties
    {
        public string FilePath { get; set; }

        public DateTime[] DateTimes { get; set; }

        /// <summary>Each item set of the file, and whether it is shown.</summary>
        public Dictionary<TsItemSet, bool> DataTypesContained { get; private set; }

        /// <summary>Lists the item sets of the dataset, or, with null, of the file at FilePath.</summary>
        public void Initilize(IResultDataset resultDataset)
        {
            DataTypesContained = (resultDataset ?? new ResultDatasetRes1D(FilePath)).GetTsItemSet().ToDictionary(s => s, s => true);
        }
    }

    /// <summary>Reads a result file in the stand-in's text format (see the top of this file).</summary>
    public class ResultDatasetRes1D : IResultDataset
    {
        private readonly List<DateTime> _dateTimes = new List<DateTime>();
        private readonly List<TsItemSet> _itemSets = new List<TsItemSet>();

        public ResultDatasetRes1D(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2 || words[0].StartsWith("#"))
                    continue;
                if (words[0] == "time")
                    _dateTimes.Add(DateTime.Parse(words[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
                else if (words[0] == "itemset")
                    _itemSets.Add(new TsItemSet { Name = words[1], Muids = words.Skip(2).ToList() });
            }
        }

        public DateTime[] GetDateTimes(bool sorted)
        {
            return sorted ? _dateTimes.OrderBy(t => t).ToArray() : _dateTimes.ToArray();
        }

        public IList<TsItemSet> GetTsItemSet()
        {
            return _itemSets.ToList();
        }
    }

    /// <summary>The result files the host opened.</summary>
    public class ResultManagerService : IResultManagerService
    {
        private readonly List<TsFileProperties> _files = new List<TsFileProperties>();

        public void Open(string file)
        {
            var dataset = new ResultDatasetRes1D(file);
            var properties = new TsFileProperties { FilePath = file, DateTimes = dataset.GetDateTimes(true) };
            properties.Initilize(dataset);
            _files.Add(properties);
        }

        public IList<TsFileProperties> GetAllTsFilesOpened()
        {
            return _files.ToList();
        }
    }
}

namespace LANNOLOR.ResultPresenter.ResultTocControl.Interface
{
    public enum TsNodeAction
    {
        Loaded,
        UnLoaded,
        Reload
    }
}

namespace LANNOLOR.Amelia.ResultView.Interface
{
    /// <summary>A result file loaded, unloaded or reloaded in the host's result tree.</summary>
    public class TsFileTreeNodeEventArgs : EventArgs
    {
        public TsFileTreeNodeEventArgs(TsNodeAction action, TsFileProperties tsFile)
        {
            Action = action;
            TsFile = tsFile;
        }

        public TsNodeAction Action { get; private set; }

        public TsFileProperties TsFile { get; private set; }
    }
}
