/*
 * Builds activity models behind IActivityModel in two ways: from explicit arguments for a new
 * read, write, direct, structure or export step, or from a saved comma-separated record. The
 * Create methods hand their arguments straight to the matching model constructor. LoadActivity
 * checks the record's length and its leading type name, then passes the whole split array to the
 * constructor for that type, which reads its own fields.
 */
using System;
using UnifiedGUI.VEDrive.Model;
using UnifiedGUI.PDMExchange.Model;
using UnifiedGUI.DordeRio.Model;
using UnifiedGUI.TALLANEX.Model;

namespace UnifiedGUI.CADverter.Model
{
    static class ActivityFactory
    {
        public static IActivityModel CreateReadActivity(string fileName, string CADFormat, string configName, string[] options)
        {
			return new ReadActivityModel(fileName, CADFormat, configName, options);
        }

        public static IActivityModel CreateWriteActivity(string fileName, string CADFormat, string configName, string[] options, int parent)
        {
			return new WriteActivityModel(fileName, CADFormat, configName, options, parent);
        }

        public static IActivityModel CreateDirectActivity(string inputFile, string outputFile, string readFormat, string writeFormat, string configName, string[] options)
        {
			return new DirectActivityModel(inputFile, outputFile, readFormat, writeFormat, configName, options);
        }

        public static IActivityModel CreateStructureActivity(string fileName, string CADFormat)
        {
			return new StructureActivityModel(fileName, CADFormat);
        }

        /// <summary>
        /// Overload for a structure step nested under another activity; it adds the parent's ID and
        /// a model name to the two-argument form.
        /// </summary>
        public static IActivityModel CreateStructureActivity(string fileName, string CADFormat, int parentID, string modelName)
        {
			return new StructureActivityModel(fileName, CADFormat, parentID, modelName);
        }

        public static IActivityModel CreateExportActivity(string xmlFileName, string CADFormat, string configName, string exportFileName, int parentID, ExportContentType contentType)
        {
			return new ExportActivityModel(xmlFileName, CADFormat, configName, exportFileName, parentID, contentType);
        }

        public static IActivityModel LoadActivity(string activityData)
        {
            IActivityModel activity;
            // Split breaks on every comma, so no saved field may contain a comma itself; the full
            // array, type name at index 0 included, goes to the constructor.
            string[] values = activityData.Split(',');
            // The nine-field minimum applies to every type, so each constructor can index up to
            // values[8]; "Read,a.step" gives two values and throws.
            if (values.Length < 9)
            {
                throw new System.ArgumentException("Invalid arguments for CreateActivity: " + activityData);
            }

            ActivityType type;
            // TryParse is case-sensitive here and also accepts numeric text, so "read" fails while
            // "0" succeeds.
            if (!Enum.TryParse<ActivityType>(values[0], out type))
            {
                throw new System.ArgumentException("Invalid ActivityModel type: " + values[0]);
            }

            switch (type)
            {
                case ActivityType.Read:
                    activity = new ReadActivityModel(values);
                    break;
                case ActivityType.Write:
                    activity = new WriteActivityModel(values);
                    break;
                case ActivityType.Structure:
                    activity = new StructureActivityModel(values);
                    break;
                case ActivityType.Export:
                    activity = new ExportActivityModel(values);
                    break;
                case ActivityType.VEDrive:
                    activity = new VEDriveStructureActivityModel(values);
                    break;
                case ActivityType.PDMExchange:
                    activity = new PDMExchangeStructureActivityModel(values);
                    break;
				case ActivityType.Direct:
					activity = new DirectActivityModel(values);
					break;
				case ActivityType.DordeRio:
					activity = new DordeRioActivityModel(values);
					break;
                // A parsed type with no case here, such as a number that names no member, yields
                // null rather than an exception, so callers must check the result.
                default:
                    activity = null;
                    break;
            }

            return activity;
        }
    }
}
