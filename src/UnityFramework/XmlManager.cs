/*
 * Holds the game's data tables in one lazily made instance. The coroutine WaitParseXml fills them
 * by building each table's reader in turn, one per frame, and reports progress through a callback.
 * A coroutine does nothing until its caller iterates it, for example with StartCoroutine. Until
 * its step has run, each table property stays null, so nothing should read the tables before the
 * coroutine ends.
 */
using System;
using System.Collections;

namespace UnityFramework
{
    /// <summary>
    /// The game's XML data tables, read once at start by WaitParseXml; each property is its table's reader.
    /// </summary>
    public class XmlManager
    {
        private static XmlManager _instance;

        public static XmlManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XmlManager();
                }
                return _instance;
            }
        }

        public GameXToData GameData { get; private set; }
        public LessonXToData LessonData { get; private set; }
        public LessonVideoXToData LessonVideo { get; private set; }
        public TeachModuleXToData TeachModuleData { get; private set; }
        public ExerciseXToData ExerciseData { get; private set; }
        public HeadDressXToData HeadDressXToData { get; private set; }
        public UserLevelXToData UserLevelData { get; private set; }
        public MathWorldCityXToData MathWorldCityData { get; private set; }
        public MathWorldDressXToData MathWorldDressData { get; private set; }
        public ShapeXToData ShapeData { get; private set; }

        /// <summary>Reads the tables one a frame, reporting the share done (0..1] after each.</summary>
        public IEnumerator WaitParseXml(Callback<float> progress)
        {
            // The order of this array is the load order, and each entry sets its own property. A
            // table added here is counted in the progress shares without any other change.
            Action[] tables =
            {
                () => GameData = new GameXToData(),
                () => LessonData = new LessonXToData(),
                () => LessonVideo = new LessonVideoXToData(),
                () => TeachModuleData = new TeachModuleXToData(),
                () => ExerciseData = new ExerciseXToData(),
                () => HeadDressXToData = new HeadDressXToData(),
                () => UserLevelData = new UserLevelXToData(),
                () => MathWorldCityData = new MathWorldCityXToData(),
                () => MathWorldDressData = new MathWorldDressXToData(),
                () => ShapeData = new ShapeXToData(),
            };
            for (int i = 0; i < tables.Length; i++)
            {
                tables[i]();
                // With ten tables the shares go 0.1, 0.2 and so on to 1.0, and the last one is
                // reported right after the final table is read. A null callback is skipped.
                progress?.Invoke((i + 1) / (float)tables.Length);
                // Yielding after every table spreads the parsing over frames. The coroutine ends
                // on the step after the tenth table.
                yield return null;
            }
        }
    }
}
