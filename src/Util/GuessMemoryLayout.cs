/*
 * Scans the memory of a running game process for values and byte patterns, and reports the
 * addresses and offsets it derives to ValueIdentified listeners. Initialize must run first: it
 * attaches MemoryAccess to the process and sets memoryCorrection, which every cutoff range and
 * report uses. Each Guess step chains Find calls: it locates a known value, then pointers to it,
 * then pointers to those, adjusting by configured slot counts and fixed offsets. Every hit is
 * reported, so one key can receive several candidates. Progress flows through the shared
 * IProgressMonitor as nested tasks, and GuessAll runs the four steps in sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DwarfManager.Util;
using System.Diagnostics;

namespace DwarfManager.Util {
    /// <summary>
    /// The class tries to identify memory
    /// regions used in the application 
    /// </summary>
    public class GuessMemoryLayout {
        // Represents the info that is given to the referred method
        public event Action<string, string, int, int> ValueIdentified;
        private MemoryAccess memoryAccess;
        private MemoryLocatorConfiguration config;
        private IProgressMonitor progressMonitor;
        /// <summary>
        /// The main module's base address minus 0x400000. ReportAddress subtracts it from each
        /// address, and the Guess methods add it to configured cutoffs, so configured addresses are
        /// relative to that fixed base.
        /// </summary>
        private int memoryCorrection;

        public GuessMemoryLayout(IProgressMonitor progressMonitor) {
            // The configuration comes from the shared MemoryLocatorConfiguration instance. No
            // memory is touched until Initialize.
            this.progressMonitor = progressMonitor;
            this.config = MemoryLocatorConfiguration.Instance;
        }

        /// <summary>
        /// Initializes the memory access object
        /// </summary>
        public void Initialize() {
            Process[] processes = Process.GetProcessesByName("dwarfort");
            //On the mac it is not as you wish
            if (processes.Length == 0) {
                processes = Process.GetProcessesByName("Dwarf Fortress");
            }
            // The first process found under either name is used. If there is none, Initialize
            // throws and memoryAccess stays unset.
            if (processes.Length > 0) {
                memoryAccess = new MemoryAccess(processes[0]);
            }
            else {
                throw new Exception("The game is not running.");
            }
            // For example, a base of 0x410000 gives a correction of 0x10000, so an address of
            // 0x512345 is also reported as 0x502345.
            memoryCorrection = processes[0].MainModule.BaseAddress.ToInt32() - 0x400000;
            ReportAddress("Basic", "BaseAddress", processes[0].MainModule.BaseAddress.ToInt32());
            ReportAddress("Basic", 
                "CheckSum", 
                DwarfFortressAccess.CalculateCheckSum(memoryAccess));
        }

        /// <summary>
        /// Reports an identified address to the listeners, together with
        /// the address corrected by the base address offset.
        /// </summary>
        /// <param name="type">Category for reporting</param>
        /// <param name="key">Identifier for reporting</param>
        /// <param name="value">A Memory Address</param>
        protected void ReportAddress(string type, string key, int value) {
            if (ValueIdentified != null) {
                ValueIdentified(type, key, value, value - memoryCorrection);
            }
        }

        /// <summary>
        /// Parses a string value 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected int ParseNumber(string value) {
            // Text starting with 0x is read as hex and other text as decimal. Text that parses
            // either way returns 0 instead of throwing, so a configuration value that does not
            // parse acts as 0 in the callers' arithmetic.
            int result = 0;
            if (value.StartsWith("0x") && 
                Int32.TryParse(value.Substring(2), 
                    System.Globalization.NumberStyles.HexNumber, 
                    null, 
                    out result)) {
                return result;
            }
            if (Int32.TryParse(value, out result)) {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Finds the given pattern inside the bound set by start and end
        /// </summary>
        /// <param name="matcher">The pattern to search for</param>
        /// <param name="start">The starting address</param>
        /// <param name="end">The end address</param>
        /// <returns></returns>
        protected IEnumerable<int> Find(Matcher matcher, int start, int end) {
            // Memory is read in 4096-byte steps, and each read takes extra bytes so a match
            // starting near the end of a step can still be compared in full. The extra amount
            // rounds the matcher length past a multiple of 4: length 6 gives 8 and length 8 gives
            // 12. Matches are tested only at 4-byte offsets from each step start. The method is
            // lazy, so reads happen as the caller iterates.
            const int step = 4096;
            int alignment = matcher.Length + (4 - matcher.Length % 4);
            byte[] buffer = new byte[step + alignment];
            int ptr = start;
            int progressCounter = 0;
            // One progress unit stands for a thousand steps, so a range of 0x10000000 bytes is
            // 65536 steps and 65 units.
            progressMonitor.StartTask("", (end - start) / step / 1000);
            while (ptr < end) {
                // read is the number of bytes returned. The scan stops there, and read is passed
                // to Matches as the bound.
                int read = memoryAccess.ReadMemory(ptr, buffer, buffer.Length);
                for (int i = 0; i < read; i += 4) {
                    if (matcher.Matches(ref buffer, i, read)) {
                        yield return ptr + i;
                    }
                }
                ptr += step;
                if (progressCounter++ >= 1000) {
                    progressMonitor.Step(1);
                    progressCounter = 0;
                }
            }
            progressMonitor.EndTask();
        }

        protected IEnumerable<int> Find(Matcher matcher) {
            // Without bounds, the scan covers from address 0 up to MemorySize.
            return Find(matcher, 0, (int)memoryAccess.MemorySize);
        }

        protected IEnumerable<int> Find(Byte?[] bytes) {
            // These overloads differ only in how the Matcher is built: from raw nullable bytes,
            // from a value converted by BytesHelper, or, in FindPattern, from a pattern string
            // handed to Matcher.
            return Find(new Matcher(bytes));
        }

        protected IEnumerable<int> Find(Byte?[] bytes, int start, int end) {
            return Find(new Matcher(bytes), start, end);
        }

        protected IEnumerable<int> Find(int value) {
            return Find(new Matcher(BytesHelper.ToBytes(value)));
        }

        protected IEnumerable<int> Find(int value, int start, int end) {
            return Find(new Matcher(BytesHelper.ToBytes(value)), start, end);
        }

        protected IEnumerable<int> Find(int[] value) {
            return Find(new Matcher(BytesHelper.ToBytes(value)));
        }

        protected IEnumerable<int> Find(string value) {
            return Find(new Matcher(BytesHelper.ToBytes(value)));
        }

        protected IEnumerable<int> Find(string value, int start, int end) {
            return Find(new Matcher(BytesHelper.ToBytes(value)), start, end);
        }

        protected IEnumerable<int> FindPattern(string value) {
            return Find(new Matcher(value));
        }

        protected IEnumerable<int> FindPattern(string value, int start, int end) {
            return Find(new Matcher(value), start, end);
        }

        /// <summary>
        /// Finds the pointer to the language vector
        /// </summary>
        public void GuessLanguageVector() {
            progressMonitor.StartTask("Determine Language Vector", 1);
            // For each occurrence of the configured word, i - 4 is searched as a pointer value.
            // Each hit j is moved back LanguageWordNumber 4-byte slots to a candidate vector
            // start. With a word number of 10, j 0x5000 gives 0x4FD8. Pointers to that start found
            // within the cutoffs are reported 4 bytes earlier.
            foreach (int i in Find(config.LanguageWord)) {
                foreach (int j in Find(i - 4)) {
                    //This at least value leads us to 1 pointer:
                    int sentinelValue = j - this.ParseNumber(this.config.LanguageWordNumber) * 4;
                    //Reports all the pointers that point to that value
                    foreach (int lang in Find(sentinelValue, 
                                              this.ParseNumber(this.config.LanguageVectorLowCutoff) + memoryCorrection, 
                                              this.ParseNumber(this.config.LanguageVectorHighCutoff) + memoryCorrection)) {
                        ReportAddress("Address", "LanguageVector", lang - 4);
                    }
                }
            }
            progressMonitor.EndTask();
        }

        public void GuessTranslationsVector() {
            progressMonitor.StartTask("Determine Translation Vector", 1);
            // Follows the same word-to-pointer-to-vector chain as GuessLanguageVector. It then
            // searches the 0x1000 bytes before each candidate vector for the translation name and
            // reports the distance as the WordTable offset. Pointers to that subvector are moved
            // back TranslationNumber slots and searched within the translation cutoffs.
            foreach (int i in Find(config.TranslationWord)) {
                foreach (int j in Find(i - 4)) {
                    int sentinelValue = j - this.ParseNumber(this.config.TranslationWordNumber) * 4;
                    // This Find has no bounds, so each candidate scans the whole of memory.
                    foreach (int trVect in Find(sentinelValue)) {
                        foreach (int head in Find(config.TranslationName, trVect - 0x1000, trVect)) {
                            //we found TranslationName, so the translation subvector starts 4 bytes earlier
                            int trnamevect = head - 4;
                            ReportAddress("Offset", "Translation.WordTable", trVect - trnamevect);
                            foreach (int ptr2 in Find(trnamevect)) {
                                int trWord = ptr2 - this.ParseNumber(this.config.TranslationNumber) * 4;
                                foreach (int trAdr in Find(trWord,
                                    this.ParseNumber(this.config.TranslationsVectorLowCutoff) + memoryCorrection,
                                    this.ParseNumber(this.config.TranslationsVectorHighCutoff) + memoryCorrection)) {
                                    ReportAddress("Address", "TranslationsVector", trAdr - 4);
                                }
                            }
                        }
                    }
                }
            }
            progressMonitor.EndTask();
        }

        /// <summary>
        /// Creates a cross product of all enumerations
        /// </summary>
        /// <param name="addresses"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        public IEnumerable<int[]> CrossProduct(List<int>[] addresses, int idx) {
            // Combinations are filled from the last list backward. The base case yields a fresh
            // array sized to the list count, and each level writes its element into slot idx of
            // the arrays from deeper levels. Lists {1,2} and {3} yield [1,3] and then [2,3]. If
            // any list is empty, nothing is yielded.
            if (idx >= addresses.Length) {
                yield return new int[idx];
                yield break;
            }
            foreach (int ptr in addresses[idx]) {
                foreach (int[] x in CrossProduct(addresses, idx + 1)) {
                    x[idx] = ptr;
                    yield return x;
                }
            }
        }

        /// <summary>
        /// Finds the Creature Vector, the Skill subvector offset,
        /// the Labor subvector offset, and the Custom Profession Offset.
        /// </summary>
        public void GuessCreaturesVector() {
            progressMonitor.StartTask("Determine Creature Vector", 1);
            foreach (int i in Find(config.CreatureNick)) {
                // Each nickname hit is moved back 32 bytes (28 + 4) to nickOffset, which anchors
                // every creature offset below. Pointers to nickOffset are creature heads, and
                // pointers to a head within the creature cutoffs are reported 4 bytes earlier.
                int nickOffset = i - 28 - 4;
                //Offests are guessed relative to nick
                foreach (int creatureHead in Find(nickOffset)) {
                    // An exception from this scan ends it for the current head only, and the loop
                    // continues with the next head.
                    try {
                        foreach (int startPointer in Find(creatureHead,
                         this.ParseNumber(this.config.CreatureVectorLowCutoff) + memoryCorrection,
                         this.ParseNumber(this.config.CreatureVectorHighCutoff) + memoryCorrection)) {
                            ReportAddress("Address", "CreatureVector", startPointer - 4);
                        }
                    } catch (Exception) { };
                }
                // determine CustomProfession subvector adress
                foreach (int j in Find(config.CreatureProfession, nickOffset, nickOffset + 0x1000)) {
                    // Measured to 4 bytes before the match, so a match 0x120 bytes past nickOffset
                    // reports 0x11C.
                    ReportAddress("Offset", "Creature.CustomProfession", j - nickOffset - 4);
                }

                //find skill vector address
                List<int>[] allAddresses = new List<int>[config.SkillPatterns.Length];
                // Each skill pattern is scanned over all memory, and its hits are kept in one list
                // per pattern, in config order, for CrossProduct.
                for (int k = 0; k < config.SkillPatterns.Length; k++) {
                    List<int> found = new List<int>();
                    foreach (int j in FindPattern(config.SkillPatterns[k])) {
                        found.Add(j);
                    }
                    allAddresses[k] = found;
                }
                // Each hit of the first pattern is searched as a pointer value. At each pointer k,
                // one 4-byte slot per pattern is read and compared with every combination of hits,
                // so k must hold one hit per pattern, in order. Matching k values are then
                // searched as pointers within 0x2000 bytes after nickOffset.
                foreach (int j in allAddresses[0]) {
                    foreach (int k in Find(j)) {
                        byte[] data = memoryAccess.ReadMemory(k, config.SkillPatterns.Length * 4);
                        foreach (int[] combination in CrossProduct(allAddresses, 0)) {
                            Matcher matcher = new Matcher(BytesHelper.ToBytes(combination));
                            if (!matcher.Matches(ref data, 0, data.Length)) {
                                continue;
                            }
                            foreach (int x in Find(k, nickOffset, nickOffset + 0x2000)) {
                                ReportAddress("Offset", "Creature.SkillVector", x - nickOffset - 4);
                            }
                        }
                    }
                }

                // find labors subvector offset
                foreach (int j in FindPattern(config.LaborsPattern, nickOffset, nickOffset + 0x2000)) {
                    // Unlike the other creature offsets, this one is reported without subtracting
                    // 4.
                    ReportAddress("Offset", "Creature.Labors", j - nickOffset);
                }
            }
            progressMonitor.EndTask();
        }

        /// <summary>
        /// Determines the address of the game internal variable
        /// "the current index of the race of the dwarf group the fortress overseer leads"
        /// </summary>
        public void GuessCurrentRaceIndex() {
            // For each nickname hit, the int at nickOffset + 0x8C is the value to compare against.
            // The literal text is located, then bytes embedding its address after a fixed byte,
            // then a wildcard-ended four-byte pattern within 0x3C bytes. The int 4 bytes past that
            // pattern is read as a candidate address.
            progressMonitor.StartTask("Determine Current Race Index Address", 1);
            foreach (int addrNick in Find(config.CreatureNick)) {
                int nickOffset = addrNick - 28 - 4;
                int raceIndex = memoryAccess.ReadInt32(nickOffset + 0x8C);
                foreach (int addrAGroupOf in Find("A group of ")) {
                    // code that pushes the address of the string
                    foreach (int addrPush in Find(BytesHelper.Concat(
                            new Byte?[] {
                                null,
                                null,
                                null,
                                0x68},
                            BytesHelper.ToBytes(addrAGroupOf)))) {
                        foreach (int addrPtrToIndex in Find(
                            new Byte?[] {
                                null,
                                0x66,
                                0x39,
                                null}, addrPush, addrPush + 0x3C)) {
                            int addrIndex = memoryAccess.ReadInt32(addrPtrToIndex + 0x04);
                            if (addrIndex > 0x1600000) {
                                continue;
                            }
                            // A read at a candidate address can throw, and such candidates are
                            // skipped. A candidate is reported only when the int stored there
                            // equals the creature's value.
                            try {
                                int valueAtAddrIndex = memoryAccess.ReadInt32(addrIndex);
                                if (valueAtAddrIndex == raceIndex) { // same as found in Race section
                                    ReportAddress("Address", "DwarvenRaceIndex", addrIndex);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            progressMonitor.EndTask();
        }

        /// <summary>
        /// Combines all memory finding steps in one method
        /// </summary>
        public void GuessAll() {
            // Initialize runs first because every step needs memoryAccess and memoryCorrection. If
            // the game is not running, its exception stops the method before the outer task
            // starts. The outer task has four units, one stepped after each guess, and each guess
            // opens its own nested task.
            Initialize();
            progressMonitor.StartTask("Determine all", 4);
            GuessLanguageVector();
            progressMonitor.Step();
            GuessTranslationsVector();
            progressMonitor.Step();
            GuessCreaturesVector();
            progressMonitor.Step();
            GuessCurrentRaceIndex();
            progressMonitor.Step();
            progressMonitor.EndTask();
        }
    }
}
