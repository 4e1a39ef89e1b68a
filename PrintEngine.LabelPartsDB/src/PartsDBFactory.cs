/*
 * Lazily loads and caches the parts databases that share one set of file paths: the main parts
 * database with its override file, the meta database, the default printer-part adjustments and the
 * custom parts file. CombinedPartsDB returns the main database itself when there are no custom
 * parts. Otherwise it returns a clone with every custom part appended and flagged IsCustom. A
 * change event from the custom database sets a rebuild flag and forces a rebuild. A superseded
 * custom or combined instance is marked expired, unless it is the main database itself. The five
 * database properties take one shared lock; because it is reentrant, CombinedPartsDB can read
 * CustomPartsDB and PartsDB while holding it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PrintEngine.LabelPartsDB
{
    public class PartsDBFactory
    {
        private PartsDatabase _partsDB;
        private CustomPartsDatabase _customPartsDB;
        /// <summary>
        /// Either the same instance as _partsDB or a clone of it with the custom parts added; see
        /// CombinedPartsDB.
        /// </summary>
        private PartsDatabase _combinedPartsDB;
        private Dictionary<string, List<DefaultPrinterPartAdjustment>> _defaultPrinterPartAdjustments;
        private MetaPartsDatabase _metaDB;
        private DefaultPrinterPartAdjustmentsDatabase _defaultPrinterPartAdjustmentsDatabase = null;

        private readonly string _partsOverridePath;
        private readonly string _mainDBpath;
        private readonly string _customDBpath;
        private readonly string _defaultPrinterPartAdjustmentPath;
        private readonly string _partsOverrideFileName = @"SyranexPartsOverride.xml";
        private readonly string _defaultPrinterPartFileName = @"DefaultPrinterPartAdjustment.xml";
        private readonly string _appPartsDbPath;
        private readonly object _lock = new object();
        /// <summary>
        /// Set when the custom database is reloaded or reports a file change; cleared only after
        /// CombinedPartsDB rebuilds.
        /// </summary>
        private bool _needsRebuildCombinedPartsDB;

        public PartsDBFactory(string MainDBpath, string appPartsDbPath, string CustomDBPath)
        {
            _mainDBpath = MainDBpath;
            _customDBpath = CustomDBPath;
            _appPartsDbPath = appPartsDbPath;
            // The override file and the default-adjustment file are expected in the same directory
            // as the main database file.
            _partsOverridePath = Path.Combine(Path.GetDirectoryName(_mainDBpath), _partsOverrideFileName);
            _defaultPrinterPartAdjustmentPath = Path.Combine(Path.GetDirectoryName(_mainDBpath), _defaultPrinterPartFileName);
        }

        public PartsDatabase PartsDB
        {
            get
            {
                lock (_lock)
                {
                    if (_partsDB == null)
                    {
                        _partsDB = new PartsDatabase();
                        // Loaded once, on first access, from the main path, the application parts
                        // path and the override file.
                        _partsDB.Load(_mainDBpath, _appPartsDbPath, _partsOverridePath);
                    }

                    return _partsDB;
                }
            }
        }

        public DefaultPrinterPartAdjustmentsDatabase DefaultPPAdjustmentsDatabase
        {
            get
            {
                lock (_lock)
                {
                    if (_defaultPrinterPartAdjustmentsDatabase != null)
                    {
                        return _defaultPrinterPartAdjustmentsDatabase;
                    }

                    _defaultPrinterPartAdjustmentsDatabase =
                      DefaultPrinterPartAdjustmentsDatabase.Load(_defaultPrinterPartAdjustmentPath);

                    return _defaultPrinterPartAdjustmentsDatabase;
                }
            }
        }

        /// <summary>
        /// The result depends on call order. If PartsDB was already loaded, the meta database is
        /// built from that instance; otherwise it is loaded on its own from the main database path.
        /// Once created, it is never replaced.
        /// </summary>
        public MetaPartsDatabase MetaDB
        {
            get
            {
                lock (_lock)
                {
                    if (_metaDB != null)
                    {
                        return _metaDB;
                    }
                    if (_partsDB == null)
                    {
                        _metaDB = MetaPartsDatabase.LoadMetaDB(_mainDBpath);
                    }
                    else
                    {
                        _metaDB = new MetaPartsDatabase(_partsDB);
                    }

                    return _metaDB;
                }
            }
        }

        public CustomPartsDatabase CustomPartsDB
        {
            get
            {
                lock (_lock)
                {
                    // The old instance is unsubscribed before it is expired, so a late change
                    // event from it no longer sets the rebuild flag. Loading a new instance also
                    // forces CombinedPartsDB to rebuild.
                    if (CustomPartsDatabaseForCombinedDbWasChanged)
                    {
                        if (_customPartsDB != null)
                        {
                            _customPartsDB.CustomPartsFileChanged -= HandleCustomPartsFileChanged;
                            _customPartsDB.SetExpired();
                        }

                        _customPartsDB = ReloadCustomPartsDatabase();
                        _customPartsDB.CustomPartsFileChanged += HandleCustomPartsFileChanged;
                        _needsRebuildCombinedPartsDB = true;
                    }

                    return _customPartsDB;
                }
            }
        }

        private void HandleCustomPartsFileChanged(object sender, EventArgs e)
        {
            if (sender is CustomPartsDatabase)
            {
                _needsRebuildCombinedPartsDB = true;
                if (_combinedPartsDB != null)
                {
                    // Force Rebuild of the combined database, so that we can broadcast the changed Parts Database Changed event.
                    _ = CombinedPartsDB;
                }
            }
        }

        /// <summary>
        /// Returns null when no custom path is configured. Tape colours are replaced with the main
        /// database's, so this call can trigger the main database load.
        /// </summary>
        private CustomPartsDatabase ReloadCustomPartsDatabase()
        {
            if (String.IsNullOrEmpty(_customDBpath))
            {
                return null;
            }

            var newCustomDb = new CustomPartsDatabase(_customDBpath);
            newCustomDb.Load();

            // The database has (by design) duplicate TapeColors in it.  Main DB has same Tape Colors as Custom Parts file.
            newCustomDb.TapeColors.Clear();
            newCustomDb.TapeColors.AddRange(PartsDB.TapeColors);
            return newCustomDb;
        }

        /// <summary>
        /// If nothing is loaded yet, this returns true when the custom file exists, so the first
        /// CustomPartsDB access loads it. If the file does not exist, it calls
        /// ReloadCustomPartsDatabase directly and reports no change. Once loaded, the custom
        /// database's own change flag decides.
        /// </summary>
        public bool CustomPartsDatabaseForCombinedDbWasChanged
        {
            get
            {
                // If the _customPartsDb hasn't been loaded yet, load it to get the latest parts.
                if (_customPartsDB == null)
                {
                    if (!File.Exists(_customDBpath))
                    {
                        _customPartsDB = ReloadCustomPartsDatabase();
                        return false;
                    }

                    return true;
                }

                return _customPartsDB.CustomPartsFileWasChanged;
            }
        }

        public PartsDatabase CombinedPartsDB
        {
            get
            {
                lock (_lock)
                {
                    // The cached combined database is returned only when the custom file is
                    // unchanged, no rebuild was requested and one was built before.
                    if (!CustomPartsDatabaseForCombinedDbWasChanged
                        && !_needsRebuildCombinedPartsDB
                        && _combinedPartsDB != null)
                    {
                        // if custom parts file was not changed and the combined parts db was already created, just return.
                        return _combinedPartsDB;
                    }

                    var customPartsDbTemp = CustomPartsDB;
                    var partsDbTemp = PartsDB;

                    // combine the parts lists.
                    if (customPartsDbTemp != null
                        && customPartsDbTemp.Parts != null
                        && customPartsDbTemp.Parts.Count > 0)
                    {
                        // The main database is cloned so that custom parts are never added to the
                        // shared _partsDB instance.
                        partsDbTemp = PartsDB.Clone() as PartsDatabase;
                        foreach (var part in customPartsDbTemp.Parts)
                        {
                            part.IsCustom = true;
                            partsDbTemp.Parts.Add(part);
                        }
                    }

                    // A previous combined database that is the main database itself is not
                    // expired, because PartsDB keeps returning that instance.
                    if (_combinedPartsDB != null && _combinedPartsDB != PartsDB)
                    {
                        // Mark that the combined Database has expired.
                        _combinedPartsDB.SetExpired();
                    }

                    _combinedPartsDB = partsDbTemp;
                    _needsRebuildCombinedPartsDB = false;

                    return _combinedPartsDB;
                }
            }
        }
    }
}
