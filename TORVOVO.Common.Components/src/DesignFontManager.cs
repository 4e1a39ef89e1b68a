/*
 * Collects the font family names used by a design's rich-text entities, lists the font families
 * installed on this computer, and reports which design fonts are missing so they can be replaced.
 * The constructor scans the design once. The installed fonts and the missing fonts are computed on
 * first property read and then cached. Because of this, SubstituteFontsNotInstalled changes the
 * design but does not refresh DesignFontsUsed or DesignFontsNotInstalledOnMachine.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using PrintEngine.UDF;


namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Tracks the fonts used in a design and the installed fonts on a computer
    /// as well as fonts used in a design but not on a computer.
    /// </summary>
    public class DesignFontManager
    {
        /// <summary>
        /// Stays null until MachineInstalledFonts is first read, then holds that snapshot.
        /// </summary>
        private List<string> _installedMachineFonts;
        private List<string> _designedFontsUsed;
        /// <summary>
        /// Built on the first read of DesignFontsNotInstalledOnMachine and never recomputed
        /// afterwards.
        /// </summary>
        private List<string> _designFontsNotInstalled;
        private Design _udfDesign;

        public List<string> MachineInstalledFonts
        {
            get
            {
                if (_installedMachineFonts == null)
                {
                    _installedMachineFonts = GetInstalledFontNames();
                }
                return _installedMachineFonts;
            }
        }

        public List<string> DesignFontsUsed
        {
            get { return this._designedFontsUsed; }
        }

        public List<string> DesignFontsNotInstalledOnMachine
        {
            get
            {
                if (_designFontsNotInstalled == null)
                {
                    _designFontsNotInstalled = FontsNotInstalledOnMachineForDesign();
                }
                return _designFontsNotInstalled;
            }
        }

        public Design UdfDesign
        {
            get { return _udfDesign; }
        }

        public DesignFontManager(Design design)
        {
            _udfDesign = design;
            // The design's fonts are scanned only here, so later edits to the design are not
            // reflected.
            _designedFontsUsed = GetTemplateFontNames(design);
        }

        /// <summary>
        /// Recomputes the result on every call. List.Contains matches names exactly and
        /// case-sensitively, so a design font "arial" is reported as missing when only "Arial" is
        /// installed. DesignFontsUsed holds no duplicates, so the result holds none either.
        /// </summary>
        public List<string> FontsNotInstalledOnMachineForDesign()
        {
            List<string> fontsNotInstalled = new List<string>();
            foreach (string font in this.DesignFontsUsed)
            {
                if (!MachineInstalledFonts.Contains(font))
                {
                    fontsNotInstalled.Add(font);
                }
            }
            return fontsNotInstalled;
        }

        /// <summary>
        /// Only entities in Regions are visited; TemplateRegions are not. The entity-level
        /// Value.Font is matched case-insensitively, not the paragraph or run fonts that
        /// GetTemplateFontNames reads.
        /// </summary>
        public void SubstituteFontsNotInstalled(string originalFontFamilyName, string replacementFontFamilyName)
        {
            foreach (Region reg in _udfDesign.Regions)
            {
                foreach (RichTextEntity rte in reg.LabelEntities.GetNonContainerEntities<RichTextEntity>())
                {
                    if (rte.Value.Font.FontFamily.Equals(
                        originalFontFamilyName,
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        rte.Value.Font.FontFamily = replacementFontFamilyName;
                    }
                }
            }
        }

        /// <summary>
        /// Takes one name per rich-text entity: the first run's font family if the first paragraph
        /// has runs, otherwise that paragraph's font. Names are kept distinct by exact match. Each
        /// entity needs at least one paragraph, because First() throws on an empty sequence.
        /// </summary>
        private List<string> GetTemplateFontNames(Design design)
        {
            List<string> fontNameList = new List<string>();

            foreach (var region in design.Regions)
            {
                foreach (var entity in region.LabelEntities)
                {
                    if (entity as RichTextEntity != null)
                    {
                        var quotedEntity = entity as RichTextEntity;
                        // If the first run's font is already listed, the else-if still runs and
                        // may add the paragraph font. For example, with runs in Arial (already
                        // listed) and a paragraph in Tahoma, Tahoma is added.
                        if (quotedEntity.Value.Paragraphs.First().Runs.Count != 0 &&
                            !fontNameList.Contains(
                                quotedEntity.Value.Paragraphs.First().Runs.First().Font.FontFamily))
                        {
                            fontNameList.Add(
                                quotedEntity.Value.Paragraphs.First().Runs.First().Font.FontFamily);
                        }
                        else if (!fontNameList.Contains(
                            quotedEntity.Value.Paragraphs.First().Font.FontFamily))
                        {
                            fontNameList.Add(
                            quotedEntity.Value.Paragraphs.First().Font.FontFamily);
                        }
                    }
                }
            }

            // Applies the same rule to template regions and shares the same list, so a name used
            // in both sets appears once.
            foreach (var region in design.TemplateRegions)
            {
                foreach (var entity in region.LabelEntities)
                {
                    if (entity as RichTextEntity != null)
                    {
                        var quotedEntity = entity as RichTextEntity;
                        if (quotedEntity.Value.Paragraphs.First().Runs.Count != 0 &&
                            !fontNameList.Contains(
                                quotedEntity.Value.Paragraphs.First().Runs.First().Font.FontFamily))
                        {
                            fontNameList.Add(
                                quotedEntity.Value.Paragraphs.First().Runs.First().Font.FontFamily);
                        }
                        else if (!fontNameList.Contains(
                            quotedEntity.Value.Paragraphs.First().Font.FontFamily))
                        {
                            fontNameList.Add(
                            quotedEntity.Value.Paragraphs.First().Font.FontFamily);
                        }
                    }
                }
            }

            return fontNameList;
        }

        /// <summary>
        /// Reads the family names reported by InstalledFontCollection, in the order it enumerates
        /// them.
        /// </summary>
        private List<string> GetInstalledFontNames()
        {
            List<string> fontNameList = new List<string>();

            InstalledFontCollection fontInstalledCollection = new InstalledFontCollection();
            foreach (System.Drawing.FontFamily family in fontInstalledCollection.Families)
            {
                fontNameList.Add(family.Name);
            }

            return fontNameList;
        }
    }
}
