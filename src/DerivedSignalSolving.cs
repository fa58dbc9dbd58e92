/*
 * Aligns several time series of source signal values onto shared timestamps so that a formula can
 * be solved at each of them. SignalValueSeriesSet gathers one SignalValueSeries per formula
 * parameter and merges all their timestamps into a sorted, distinct list. For each timestamp it
 * asks a SeriesIterator per series for the nearest sample within the backward and forward
 * tolerances. Each timestamp yields a ParameterValsAtTime holding parameter name and value pairs
 * in series order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.ECObjects.Expressions;
using Bentley.ECObjects.Schema;
using Bentley.ECObjects.Standards;

namespace Syrofen.SCADA.Domain.Support
{
   public class ParameterValsAtTime
   {
      public ParameterValsAtTime(DateTime refTime, IList<IDerivedSignalFormulaParameterValue> pVals)
      {
         ReferenceTime = refTime;
         PVals = pVals;
      }

      public DateTime ReferenceTime { get; }
      public IList<IDerivedSignalFormulaParameterValue> PVals { get; }


      /// <summary>
      /// Quality is Good only when no value is NaN; an empty list also counts as Good, since All is
      /// true for no elements.
      /// </summary>
      public SignalValueQuality GetAggregateQuality()
      {
         if (PVals.All(pVal => !double.IsNaN(pVal.Value)))
            return SignalValueQuality.Good;
         
         return SignalValueQuality.None;
      }
   }

   /// <summary>
   /// Index1 and Index2 mark two neighbouring samples, the interval under test. They only ever move
   /// forward, so a single iterator can serve only references given in ascending order.
   /// </summary>
   public class SeriesIterator
   {
      public const int SIGNAL_NOT_FOUND = -1;

      public SeriesIterator(IDerivedSignalFormulaParameter parameterData, List<ISignalValue> vals, double backTolInHours, double forwardTolInHours)
      {
         ParameterData = parameterData;
         ActiveIndex = 0;
         Index1 = 0;
         // With one value both indices point at it, so the loop still runs; otherwise the first
         // interval is samples 0 and 1.
         Index2 = vals.Count == 1 ? 0 : 1;
         Values = vals;

         BackTolerance = backTolInHours;
         ForwardTolerance = forwardTolInHours;
      }

      public ISignalValue NextBestSignalForDateTime(DateTime reference)
      {
         // An empty series never enters the loop and always yields the bad signal. A single value
         // starts as its own interval, so the start and end checks can match it.
         while (Index2 < Values.Count)
         {
             // At or before the first sample, a reference within ForwardTolerance of it takes the
             // first sample, and anything earlier gets the bad signal. The end is handled the same
             // way with BackTolerance, so only references strictly between the first and last
             // samples reach the interval search.
             if( reference <= StartDateTime && reference >= StartDateTime.AddHours(-ForwardTolerance))
             {
                ActiveIndex = 0;
                return ActiveSignal;
             }

             if (reference < StartDateTime)
             {
                ActiveIndex = SIGNAL_NOT_FOUND;
                return NullBadSignal;
             }

             if (reference >= EndDateTime && reference <= EndDateTime.AddHours(BackTolerance))
             {
                ActiveIndex = Values.Count -1;
                return ActiveSignal;
             }
             
             if (reference > EndDateTime)
             {
                ActiveIndex = SIGNAL_NOT_FOUND;
                return NullBadSignal;   
             }

             ISignalValue firstT = Values[Index1];
             ISignalValue secondT = Values[Index2];

             // The interval is half open, so a reference equal to the second sample is matched
             // later, as the first sample of the next interval or by the end check.
             if (reference >= firstT.TimeStamp && reference < secondT.TimeStamp)
             {
                if (reference == firstT.TimeStamp)
                {
                   ActiveIndex = Index1;
                   return ActiveSignal;
                }

                // Worked case with samples at 10:00 and 12:00 and both tolerances at 1 hour. 10:30
                // gives gaps of 0.5 and 1.5; only the back gap fits, so 10:00 is used. 11:00 ties
                // at 1 and 1 and takes the earlier sample. 11:30 takes 12:00.
                double backGap = (reference - firstT.TimeStamp).TotalHours;
                double forwardGap = (secondT.TimeStamp - reference).TotalHours;

                if (backGap <= BackTolerance && forwardGap <= ForwardTolerance)
                {
                   if (backGap < forwardGap)
                      ActiveIndex = Index1;
                   else if (forwardGap < backGap)
                   {
                      ActiveIndex = Index2;
                   }
                   else
                   {
                      ActiveIndex = Index1;
                   }
                }
                else if (backGap <= BackTolerance)
                {
                   ActiveIndex = Index1;
                }
                else if (forwardGap <= ForwardTolerance)
                {
                   ActiveIndex = Index2;
                }
                else
                {
                   // Neither neighbour is close enough, so ActiveSignal returns the bad signal.
                   ActiveIndex = SIGNAL_NOT_FOUND;
                }

                return ActiveSignal;
             }

             NextInterval();
         }

         return NullBadSignal;
      }

      private DateTime StartDateTime => Values[0].TimeStamp;

      private DateTime EndDateTime => Values[Values.Count - 1].TimeStamp;
      
      void NextInterval()
      {
         Index1 = Index2;
         Index2++;
      }

      public IDerivedSignalFormulaParameter ParameterData { get; }
      /// <summary>
      /// The not-found marker maps to SignalValue.None instead of indexing the list.
      /// </summary>
      public ISignalValue ActiveSignal => ActiveIndex == SIGNAL_NOT_FOUND ? NullBadSignal : Values[ActiveIndex];

      private ISignalValue NullBadSignal => SignalValue.None;

      #region Iteration Props.

      int Index1 { get; set; }

      int Index2 { get; set; }

      int ActiveIndex { get; set; }

      List<ISignalValue> Values { get; }

      double BackTolerance { get; }

      double ForwardTolerance { get; }

      #endregion
   }

   public class SignalValueSeries : IEnumerable<ISignalValue>
   {
      public SignalValueSeries(IDerivedSignalFormulaParameter parameterData, IEnumerable<ISignalValue> sigVals)
      {
         // The samples are copied into a new list, and every iterator from CreateIterator reads
         // that same list without copying it.
         SignalValues = new List<ISignalValue>(sigVals);
         ParameterData = parameterData;
      }

      public SeriesIterator CreateIterator(double backwardTolerance, double forwardTolerance) => new SeriesIterator(ParameterData, SignalValues, backwardTolerance, forwardTolerance);

      public int Count => SignalValues.Count;

      public IDerivedSignalFormulaParameter ParameterData { get; }

      public List<ISignalValue> SignalValues { get; }
      public IEnumerator<ISignalValue> GetEnumerator() => SignalValues.GetEnumerator();
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
   }

   public class SignalValueSeriesSet
   {
      public List<SignalValueSeries> SeriesSet { get; } = new List<SignalValueSeries>();      

      public void AddSeries(SignalValueSeries s) => SeriesSet.Add(s);
      
      public IEnumerable<ParameterValsAtTime> ParametersOverTime(double backwardToleranceInHours, double forwardToleranceInHours)
      {
         // With a single series no alignment is needed: every sample becomes its own time point,
         // whatever the tolerances are.
         if (SeriesSet.Count == 1)
         {
            var series = SeriesSet[0];
            foreach (var sigValue in series)
               yield return new ParameterValsAtTime(sigValue.TimeStamp, new[] { GetParameterValueFrom(series.ParameterData.ParameterName, sigValue.Value) }.ToList());

            yield break;
         }
         

         var dateSet = BuildDateSet(); // First, sorted, distinct list of dates.

         // This Select is not materialized, so each date below enumerates it again and gets new
         // iterators that search from the first interval. The iterators' forward-only state
         // therefore never carries from one date to the next.
         var itersByParameter = SeriesSet.Select(series => series.CreateIterator(backwardToleranceInHours, forwardToleranceInHours));

         // Every date from any series is visited, so a series without a sample at that date falls
         // back to its nearest sample within tolerance or to the bad signal's value.
         foreach (var date in dateSet)
         {
            yield return new ParameterValsAtTime(date, 
               itersByParameter.Select(iter => 
               {
                  return GetParameterValueFrom(pName: iter.ParameterData.ParameterName, pVal: iter.NextBestSignalForDateTime(date).Value);
               })
               .ToList() 
            );
         }
      }

      private List<DateTime> BuildDateSet()
      {
         // This builds the union of timestamps across all series; duplicates collapse, and the
         // sort puts them in ascending order.
         HashSet<DateTime> datesSet = new HashSet<DateTime>();  // Set of distinct dates

         foreach (var t in SeriesSet)
         {
            foreach (var d in t)
            {
               datesSet.Add(d.TimeStamp);
            }
         }

         List<DateTime> dates = datesSet.ToList();
         dates.Sort();
         return dates;                            
      }

      internal static IDerivedSignalFormulaParameterValue GetParameterValueFrom(string pName, double pVal) => new ParameterValue(pName, pVal);

      public int Count => SeriesSet.Count;
   }
}
