/*
 * Describes one scanned page layout as a name, a size and a collection of graphs, and derives
 * every other view from those graphs by looking them up by type string. Only Name, Graphs, Size,
 * CodeLength and ChooseLength lack JsonIgnore, so they are the persisted state, and each computed
 * getter re-queries Graphs on every call. The question methods group graphs by Property.Index into
 * Question objects, and each Question's Rect map is keyed by the graph's Value or block index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Scan.Core.Control;
using Newtonsoft.Json;

namespace Scan.Core
{
    public class Page
    {
        public String Name
        {
            get;
            set;
        }

        public GraphCollection Graphs
        {
            get;
            set;
        }

        public Size Size
        {
            get;
            set;
        }

        [JsonIgnore]
        public Graph[] Location
        {
            get
            {
                  // Points are copied first and images after them into a fixed array of three. A
                  // combined count above three makes CopyTo throw, and a shorter total leaves null
                  // slots at the end.
                  Graph[] Ret = new Graph[3];
                  Graph[] points = Graphs.GetGraphsByType("LocationPoint");
                  Graph[] images = Graphs.GetGraphsByType("LocationImage");
                  points.CopyTo(Ret, 0);
                  images.CopyTo(Ret, points.Length);
                  // The array is sorted by Property.Name only when all three slots are filled,
                  // because the orderby would dereference a null slot. For example, two points
                  // plus one image come back in name order. A partial set keeps points-then-images
                  // order.
                  if(Ret[0] != null & Ret[1] != null & Ret[2]!=null)
                  {
                      Ret = (from x in Ret
                             orderby x.Property.Name
                             select x).ToArray();
                  }
                  return Ret;
            }
        }

        [JsonIgnore]
        public Graph TagImage
        {
            get
            {
                Graph[] Ret = Graphs.GetGraphsByType("TagImage");
                return Ret.Length == 0 ? null : Ret.First();
            }
        }

        [JsonIgnore]
        public bool LocationEffective
        {
            get
            {
                // This calls Location three times, rebuilding the array each time, and is true
                // only when three anchor graphs exist.
                return Location[0] != null && Location[1] != null && Location[2] != null;
            }
        }

        [JsonIgnore]
        public bool IsAB
        {
            get
            {
                // Because && binds tighter than ||, this is true when both A and B graphs exist,
                // or when either an AImg or a BImg graph exists on its own.
                return AB[0] != null && AB[1] != null || AImage != null || BImage !=null;
            }
        }

        [JsonIgnore]
        public Graph[] AB
        {
            get
            {
                // Only the first graph of type A and of type B is used, and any further graphs of
                // those types are ignored.
                Graph[] Ret = new Graph[2];
                if (Graphs.GetGraphsByType("A").Length != 0) Ret[0] = Graphs.GetGraphsByType("A")[0];
                else
                    Ret[0] = null;
                if (Graphs.GetGraphsByType("B").Length != 0) Ret[1] = Graphs.GetGraphsByType("B")[0];
                else Ret[1] = null;
                return Ret;            
            }
        }

        [JsonIgnore]
        public Graph AImage
        {
            get
            {
                Graph[] Ret = Graphs.GetGraphsByType("AImg");
                return Ret.Length > 0 ? Ret[0] : null;
            }
        }

        [JsonIgnore]
        public Graph BImage
        {
            get
            {
                Graph[] Ret = Graphs.GetGraphsByType("BImg");
                return Ret.Length > 0 ? Ret[0] : null;
            }
        }

        /// <summary>
        /// CodeLength is stored with the page and is not derived from the number of Code graphs
        /// here.
        /// </summary>
        [DefaultValue(0)]
        public int CodeLength
        {
            get;
            set;
        }

        [JsonIgnore]
        public Graph[] Code
        {
            get
            {
                return Graphs.GetGraphsByType("Number");
            }
        }

        [JsonIgnore]
        public Graph CodeImage
        {
            get
            {
                return Graphs.GetGraphsByType("NumberImage").Length == 0 ? null :Graphs.GetGraphsByType("NumberImage")[0];
            }
        }

        [JsonIgnore]
        public Graph Loss
        {
            get
            {
                return Graphs.GetGraphsByType("Loss").Length == 0 ? null : Graphs.GetGraphsByType("Loss")[0];
            }
        }

        [JsonIgnore]
        public Graph[] Objective
        {
            get
            {
                return Graphs.GetGraphsByType("Object");
            }
        }

        [JsonIgnore]
        public Graph[] Subjective
        {
            get
            {
                return Graphs.GetGraphsByType("Subject");
            }
        }

        public int ChooseLength
        {
            get;
            set;
        }

        [JsonIgnore]
        public Graph[] Choose
        {
            get
            {
                return Graphs.GetGraphsByType("Choose");
            }
        }

        [JsonIgnore]
        public Graph[] Check
        {
            get
            {
                return Graphs.GetGraphsByType("Check");
            }
        }

        [JsonIgnore]
        public Graph[] Correct
        {
            get 
            {
                return Graphs.GetGraphsByType("Line");
            }
        }

        /// <summary>
        /// The first graph seen for an index sets the question's Name, single/multi flag and
        /// ChooseIndex. Later graphs with that index only add Rect entries keyed by their Value.
        /// </summary>
        public Dictionary<int, Question> ObjectQuestion()
        {
            Dictionary<int, Question> Ret = new Dictionary<int, Question>();

            foreach (Graph item in this.Objective)
            {
                if (!Ret.Keys.Contains(item.Property.Index))
                {
                    Question q = new Question() { Index = item.Property.Index, Name = item.Property.Name, DanDuoXuan = item.Property.SingleOrMulti, ChooseIndex = item.Property.ChooseIndex };
                    q.Rect.Add(item.Property.Value, item);
                    Ret.Add(item.Property.Index, q);
                }
                else
                {
                    Ret[item.Property.Index].Rect.Add(item.Property.Value, item);
                }
            }

            // The dictionary is rebuilt in ascending index order so callers enumerate questions by
            // number. For example, graphs with indexes 3, 1, 3 give keys 1 then 3, and question 3
            // holds two Rect entries.
            return (from x in Ret orderby x.Key select x).ToDictionary(k => k.Key, v => v.Value);
        }

        public Dictionary<int, Question> SubjectQuestion()
        {
            Dictionary<int, Question> Ret = new Dictionary<int, Question>();

            // Subjective graphs with an index of zero or below are skipped entirely. Rect is keyed
            // by BlockIndex, so one question can span several blocks.
            foreach (Graph item in Subjective.Where(x => x.Property.Index > 0))
            {
                if (!Ret.Keys.Contains(item.Property.Index))
                {
                    Question q = new Question() { Index = item.Property.Index, Name = item.Property.Name, ChooseIndex = item.Property.ChooseIndex };
                    q.Rect.Add(item.Property.BlockIndex.ToString(), item);
                    Ret.Add(item.Property.Index, q);
                }
                else
                {
                    Ret[item.Property.Index].Rect.Add(item.Property.BlockIndex.ToString(), item);
                }
            }

            return (from x in Ret orderby x.Key select x).ToDictionary(k => k.Key, v => v.Value);
        }

        public Dictionary<int, Question> ChooseQuestion()
        {
            Dictionary<int, Question> Ret = new Dictionary<int, Question>();
            foreach (var item in Choose)
            {
                if (!Ret.Keys.Contains(item.Property.Index))
                {
                    Question q = new Question() { Index = item.Property.Index, Name = item.Property.Name };
                    q.Rect.Add(item.Property.Value, item);
                    Ret.Add(item.Property.Index, q);
                }
                else
                {
                    Ret[item.Property.Index].Rect.Add(item.Property.Value, item);
                }
            }

            foreach (Question item in Ret.Values)
            {
                // Each question's options are sorted by their string key, so "10" sorts before
                // "2". The outer dictionary is not re-sorted here and keeps the order in which
                // indexes were first met.
                item.Rect = (from x in item.Rect orderby x.Key select x).ToDictionary(k => k.Key, v => v.Value);
            }
            return Ret;
        }

        /// <summary>
        /// This groups Number graphs by index, sorts each group's Rect by Value, and then orders
        /// the groups by index.
        /// </summary>
        public Dictionary<int, Question> Numbers()
        {
            Dictionary<int, Question> Ret = new Dictionary<int, Question>();
            foreach (var item in Code)
            {
                if (!Ret.Keys.Contains(item.Property.Index))
                {
                    // Number groups carry only an Index, with no Name or ChooseIndex.
                    Question q = new Question() { Index = item.Property.Index };
                    q.Rect.Add(item.Property.Value, item);
                    Ret.Add(item.Property.Index, q);
                }
                else
                {
                    Ret[item.Property.Index].Rect.Add(item.Property.Value, item);
                }
            }

            foreach (Question item in Ret.Values)
            {
                item.Rect = (from x in item.Rect orderby x.Key select x).ToDictionary(k => k.Key, v => v.Value);
            }

            Ret = (from x in Ret orderby x.Key select x).ToDictionary(k => k.Key, v => v.Value);
            return Ret;
        }
    }
}
