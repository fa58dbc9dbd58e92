/*
 * Builds a SignalValueTransformer for a SCADA signal or data source from the rows in its
 * SignalTransforms collection field. Both public methods forward to NewSignalValueTransformer with
 * the matching support element type. That method picks the status column for the value type,
 * filters rows to the matching target element, and turns each row into a SubstituteRule or
 * ThresholdRule, keeping a Default rule last. Null comes back for Normal or TankStatus values,
 * when no rows match, or when the first row is NoTransform.
 */
using Syrofen.Domain;
using Syrofen.Support.Support;
using Syrofen.Support.User;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Syrofen.SCADA.Domain.Support
{
    /// <summary>
    /// Normal means no transformer is built, and TankStatus also yields null.
    /// </summary>
    public enum ScadaValueType
    {
        Normal,
        PipeStatus,
        PumpStatus,
        ValveStatus,
        GPVStatus,
        TankStatus
    }

    public static class SignalValueTransformerFactory
    {
        public static ISignalValueTransformer NewDatasourceSignalTransformer(
          IDomainDataSet domainDataSet,
          int dataSourceId,
          ScadaValueType scadaValueType)
        {
            return NewSignalValueTransformer(
              domainDataSet,
              dataSourceId,
              SupportElementType.DataSource,
              scadaValueType);
        }

        public static ISignalValueTransformer NewSignalTransformer(
          IDomainDataSet domainDataSet,
          int sigID,
          ScadaValueType scadaValueType)
        {
            return NewSignalValueTransformer(
              domainDataSet,
              sigID,
              SupportElementType.ScadaSignal,
              scadaValueType);
        }

        private static ISignalValueTransformer NewSignalValueTransformer(
          IDomainDataSet domainDataSet,
          int elementID,
          SupportElementType supportType,
          ScadaValueType scadaValueType)
        {
            // Normal values need no rules, so nothing is read and the caller gets null.
            if (scadaValueType == ScadaValueType.Normal)
                return null;
            ISupportElementManager supportElementManager = domainDataSet.SupportElementManager((int)supportType);
            IField signalTransformsField = supportElementManager.SupportElementField("SignalTransforms");
            // The field value for elementID is itself a row collection, and each row is one
            // configured transform.
            ICollectionFieldListManager collectionFieldListManager = (ICollectionFieldListManager)signalTransformsField.GetValue(
              elementID);
            IEditField targetElementField = (IEditField)collectionFieldListManager.Field("TransformTargetElementType");
            IEditField relationalOperatorField = (IEditField)collectionFieldListManager.Field("RelationalOperator");
            IEditField transformTypeField = (IEditField)collectionFieldListManager.Field("TransformType");
            IEditField thresholdValueField = (IEditField)collectionFieldListManager.Field("ThresholdTransformType_ThresholdValue");
            IEditField matchingValueField = (IEditField)collectionFieldListManager.Field("SubstituteTransformType_MatchingValue");
            IField transformValueField;
            // Chooses the column whose stored status becomes each rule's result. GPVStatus reuses
            // the valve column, TankStatus returns null before any query, and any other value
            // throws.
            switch (scadaValueType)
            {
                case ScadaValueType.PipeStatus:
                    transformValueField = (IEditField)collectionFieldListManager.Field("TransformPipeStatus");
                    break;
                case ScadaValueType.PumpStatus:
                    transformValueField = (IEditField)collectionFieldListManager.Field("TransformPumpStatus");
                    break;
                case ScadaValueType.ValveStatus:
                    transformValueField = (IEditField)collectionFieldListManager.Field("TransformValveStatus");
                    break;
                case ScadaValueType.GPVStatus:
                    transformValueField = (IEditField)collectionFieldListManager.Field("TransformValveStatus");
                    break;
                case ScadaValueType.TankStatus:
                    return null;
                default:
                    throw new InvalidOperationException("The specified scada value type was not handled.");
            }
            SortContextCollection sortContextCollection = new SortContextCollection();
            FilterContextCollection filterContextCollection = new FilterContextCollection();
            TransformTargetElementType transformationElementType = GetTransformationElementType(scadaValueType);
            // Keeps only rows aimed at this value's element type; for example, PumpStatus keeps
            // Pump rows.
            filterContextCollection.Add(targetElementField, ComparisonOperator.Equal, (int)transformationElementType);
            // GPV rows whose valve status is Inactive are excluded, so no GPV rule yields
            // Inactive.
            if (scadaValueType == ScadaValueType.GPVStatus)
            {
                IField valveStatusField = (IEditField)collectionFieldListManager.Field("TransformValveStatus");
                filterContextCollection.Add(valveStatusField, ComparisonOperator.NotEqual, (int)TransformValveStatus.Inactive);
            }
            // The sort collection is empty, so rule order is the order SelectElementIDs returns.
            HmIDCollection hmIdCollection = (HmIDCollection)((ISelectableManager)collectionFieldListManager).
              SelectElementIDs(sortContextCollection, filterContextCollection);
            int count = hmIdCollection.Count;
            // Only the first row is checked for NoTransform. A later NoTransform or
            // ChangeRateTransform row reaches the default case below and throws.
            if (count == 0 || (TransformType)transformTypeField.GetValue(hmIdCollection[0]) == TransformType.NoTransform)
                return null;
            List<ISignalRule> signalRules = new List<ISignalRule>(count);
            bool defaultUsed = false;
            for (int index = 0; index < count; ++index)
            {
                int id = hmIdCollection[index];
                TransformType transformType = (TransformType)transformTypeField.GetValue(id);
                RelationalOperator relationalOperator = (RelationalOperator)relationalOperatorField.GetValue(id);
                // The stored status becomes the rule's numeric result; for example, a stored
                // PumpOff (1) gives 1.0.
                double toTransform = Convert.ToDouble(transformValueField.GetValue(id));
                ISignalRule signalRule = null;
                switch (transformType)
                {
                    case TransformType.SubstituteTransform:
                        string sourceValue = Convert.ToString(matchingValueField.GetValue(id), CultureInfo.InvariantCulture);
                        signalRule = new SubstituteRule(relationalOperator, sourceValue, toTransform);
                        break;
                    case TransformType.ThresholdTransform:
                        object thresholdValue = thresholdValueField.GetValue(id);
                        // A threshold not stored as a boxed double, null included, falls back to
                        // 0.0.
                        signalRule = new ThresholdRule(relationalOperator, thresholdValue is double ? (double)thresholdValue : 0.0,
                          toTransform);
                        break;
                    default:
                        throw new InvalidOperationException("The specified transformation type was not handled.");
                }
                // After a Default rule is added, each later rule goes just before the last slot,
                // because the list then holds index items. Rows A(Equal), B(Default), C, D build
                // [A], [A,B], [A,C,B], [A,C,D,B].
                if (defaultUsed)
                {
                    signalRules.Insert(index - 1, signalRule);
                }
                else
                {
                    signalRules.Add(signalRule);
                    // Only the first Default row sets the flag. A later Default row is inserted
                    // before it like any other rule: A(Default), B(Default) gives [B,A].
                    defaultUsed = relationalOperator == RelationalOperator.Default;
                }
            }
            return new SignalValueTransformer((IEnumerable<ISignalRule>)signalRules);
        }

        /// <summary>
        /// Valve and GPVStatus share Valve. Normal or TankStatus throw here, but the caller returns
        /// before calling with them.
        /// </summary>
        private static TransformTargetElementType GetTransformationElementType(ScadaValueType scadaValueType)
        {
            switch (scadaValueType)
            {
                case ScadaValueType.PipeStatus:
                    return TransformTargetElementType.Pipe;
                case ScadaValueType.PumpStatus:
                    return TransformTargetElementType.Pump;
                case ScadaValueType.ValveStatus:
                case ScadaValueType.GPVStatus:
                    return TransformTargetElementType.Valve;
                default:
                    throw new NotSupportedException("The specified scada value type was not handled.");
            }
        }
    }
}
