using System;
using System.Collections.Generic;
using System.Diagnostics;
using DwarfManager;
using DwarfManager.Data;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using DwarfManager.Util;
using System.IO;

namespace DwarfManager
{
	/// <summary>
	/// A profession is identified by its custom name when one is set, otherwise by its standard
	/// description. CustomProfessionName must not be null for Equals, GetHashCode and CompareTo.
	/// </summary>
	public class Profession : IComparable<Profession>
	{
		ProfessionDescription professionDescription;
		string customProfessionName;
        
        public Profession() { }

        public ProfessionDescription ProfessionDescription
        {
            get { return this.professionDescription; }
            set { this.professionDescription = value; }
        }

        public string CustomProfessionName
        {
            get { return this.customProfessionName; }
            set { this.customProfessionName = value; }
        }

        public override bool Equals(object obj)
        {
            Profession prof = obj as Profession;
            if (prof != null)
            {
                // If either profession is custom, it's the NAME that counts
                if (prof.CustomProfessionName.Length > 0 || this.CustomProfessionName.Length > 0) { return prof.CustomProfessionName == this.CustomProfessionName; }
    
                // Return the internal object reference type from the config instead of checking exact copies.
                return (prof.ProfessionDescription == this.ProfessionDescription);
            }
			return false;
        }

        public override int GetHashCode()
        {
            // Matches Equals: the custom name hash is used, otherwise the description Id, which is
            // the same for the shared description instance.
            if (this.CustomProfessionName.Length > 0) { return this.customProfessionName.GetHashCode(); }
            return this.professionDescription.Id;
        }

        public int CompareTo(Profession other)
        {
            // With this false, custom professions sort after all standard ones. Custom ones sort
            // by name and standard ones by description Id.
            bool customAfterStandard = false;
            if (this.CustomProfessionName.Length > 0)
            {
                if (other.CustomProfessionName.Length > 0) { return this.CustomProfessionName.CompareTo(other.CustomProfessionName); }
                else                                       { if (!customAfterStandard) { return +1; } else { return -1; } }
            }
            else
            {
                if (other.CustomProfessionName.Length > 0) { if (!customAfterStandard) { return -1; } else { return +1; } }
                else                                       { return this.ProfessionDescription.Id.CompareTo(other.ProfessionDescription.Id); }
            }

        }

        public override string ToString()
        {
            if (this.customProfessionName != null && this.customProfessionName.Length > 0) { return this.customProfessionName; }
            return this.professionDescription.Name;
        }

	}


	/// <summary>
	/// Attaches to a game process, picks the memory layout by checksum, and reads or writes
	/// creatures while the game's threads are suspended.
	/// </summary>
	public class DwarfFortressAccess
	{
		[DllImport("Kernel32.dll")]
		private static extern IntPtr OpenThread(Int32 desiredAccess, bool inheritHandle, Int32 pid);

		[DllImport("Kernel32.dll")]
		private static extern Int32 ResumeThread(IntPtr thread);

		[DllImport("Kernel32.dll")]
		private static extern Int32 SuspendThread(IntPtr thread);

		[DllImport("Kernel32.dll")]
		private static extern bool CloseHandle(IntPtr handle);

		[DllImport("Kernel32.dll")]
		private static extern Int32 GetLastError();


		private Process process;
		private MemoryAccess memoryAccess;
		private MemoryLayout memoryLayout;

		public DwarfFortressAccess(Process process)
		{
			this.process = process;

			this.memoryAccess = new MemoryAccess(process);
			this.memoryLayout = this.DetermineMemoryLayout();
			// Layout addresses assume the default 32-bit image base 0x00400000. Example: a module
			// loaded at 0x01200000 gives a correction of 0x00E00000.
			this.memoryLayout.Initialize(process.MainModule.BaseAddress.ToInt32() - 0x00400000);

			this.UpdateMemoryReferences();
		}

		protected MemoryLayout DetermineMemoryLayout()
		{
			int checkSum = CalculateCheckSum(this.memoryAccess);
			MemoryLayout result;
            
			// The checksum appears in hex in the message so a matching layout can be added to the
			// configuration.
			if ((result = Configuration.Instance.GetMemoryLayout(checkSum)) == null) { throw new Exception(String.Format("Unknown DwarfFortress version (checksum is 0x{0:x})", checkSum)); }
			return result;
		}

        /// <summary>
        /// Returns the PE TimeDateStamp. e_lfanew at 0x3C locates the header. The +4 skips the
        /// "PE\0\0" signature, and the next +4 skips Machine and NumberOfSections.
        /// </summary>
        public static int CalculateCheckSum(MemoryAccess memoryAccess)
        {
            int mainModuleAddress = memoryAccess.Process.MainModule.BaseAddress.ToInt32();

            // Read DOS-header 
            if (memoryAccess.ReadByte(mainModuleAddress + 0) != 'M' || memoryAccess.ReadByte(mainModuleAddress + 1) != 'Z') { throw new Exception("Not a valid executable."); }

            // Calculate address of newer PE-header by using 32-bit-integer stored at index 0x3c of the mainModuleAddress.
            int ptrPEHeader = mainModuleAddress + memoryAccess.ReadInt32(mainModuleAddress + 0x3c);

            // Read PE-Signature
            if (memoryAccess.ReadByte(ptrPEHeader + 0) != 'P' || memoryAccess.ReadByte(ptrPEHeader + 1) != 'E') { throw new Exception("PE header not valid."); }

            // Read TimeDateStamp from PE-Header
            return memoryAccess.ReadInt32(ptrPEHeader + 4 + 4);
        }

        protected int CalculateCheckSumOld()
        {
            int mainModuleAddress = this.process.MainModule.BaseAddress.ToInt32();
            int ptrEnd = mainModuleAddress + 0x1000; // processes in VISTA have their startup procedure skipped into data section, so we need to stop sooner

            byte[] startupCode = this.memoryAccess.ReadMemory(mainModuleAddress, ptrEnd - mainModuleAddress);

            byte[] md5Hash = MD5.Create().ComputeHash(startupCode);
            foreach (byte x in md5Hash) { Console.Write("{0:x}", x); }

            int checkSum1 = 0;
            int checkSum2 = 1;
            // checkSum2 is a running byte sum and checkSum1 sums those running totals, so earlier
            // bytes weigh more. The sbyte cast makes bytes of 0x80 and above count as negative.
            for (int offset = 0; offset < startupCode.Length; offset++)
            {
                checkSum1 += checkSum2;
                checkSum2 += (sbyte)startupCode[offset];
            }
            return checkSum1;
        }

		protected void UpdateMemoryReferences()
		{
			this.actualDwarfRaceId = this.memoryAccess.ReadInt32(this.memoryLayout["DwarvenRaceIndex"]);

			// Reads the start pointer at +0x04, the same vector layout EnumerateVector uses.
			this.actualLanguageTable = this.memoryAccess.ReadInt32(this.memoryLayout["LanguageVector"] + 0x04);
			int defaultTranslations = this.memoryAccess.ReadInt32(this.memoryLayout["TranslationsVector"] + 0x04);
			int dwarvenTranslation = this.memoryAccess.ReadInt32(defaultTranslations + this.memoryLayout["Translations.Dwarf"]);
			this.actualDwarfTranslationTable = this.memoryAccess.ReadInt32(dwarvenTranslation + this.memoryLayout["Translation.WordTable"]);
		}

		/// <summary>
		/// Windows keeps a suspend count per thread, and a thread runs only when it drops back to
		/// zero. Every Suspend therefore needs matching ResumeThread calls.
		/// </summary>
		protected void Suspend()
		{
            foreach (ProcessThread thread in this.process.Threads)
			{
				// Mono lists another process's threads as null entries; there is nothing to suspend.
				if (thread == null) { continue; }
				// 2 is THREAD_SUSPEND_RESUME, the only access right needed here.
				IntPtr hThread = OpenThread(2, false, thread.Id);
				if (hThread == IntPtr.Zero) { throw new Exception("Could not open thread! (Error: " + GetLastError() + ")"); }

				SuspendThread(hThread);
				CloseHandle(hThread);
			}
		}

		protected void Resume()
		{
			foreach (ProcessThread thread in this.process.Threads) 
			{
				// Mono lists another process's threads as null entries; there is nothing to resume.
				if (thread == null) { continue; }
				IntPtr hThread = OpenThread(2, false, thread.Id);
				if (hThread == IntPtr.Zero) { throw new Exception("Could not open thread! (Error: " + GetLastError() + ")"); }
				
				ResumeThread(hThread);
				CloseHandle(hThread);
			}
		}

		public Process Process
		{
			get { return this.process; }
		}

		public string Version
		{
			get { return this.memoryLayout.Name; }            
		}

		public bool IsValid
		{
            get { return !this.process.HasExited; }
		}

		protected bool IsValidDwarf(int address)
		{
			// If it's an empty vector, reject it
			if ((this.memoryAccess.ReadInt32(address + this.memoryLayout["Creature.Flags1"]) & this.memoryLayout["Creature.Flags1.Invalidate"]) > 0) { return false; }
			if ((this.memoryAccess.ReadInt32(address + this.memoryLayout["Creature.Flags2"]) & this.memoryLayout["Creature.Flags2.Invalidate"]) > 0) { return false; }

			// If it's not from the dwarven race, reject it
			if (this.memoryAccess.ReadInt32(address + this.memoryLayout["Creature.Race"]) != this.actualDwarfRaceId) { return false; }

			return true;
		}

        protected Profession ReadProfession(int address)
        {
            Profession result = new Profession();
            result.CustomProfessionName = this.memoryAccess.ReadString(address + this.memoryLayout["Creature.CustomProfession"]);

            // The profession id is a single byte, 0 to 255.
            int professionId = this.memoryAccess.ReadByte(address + this.memoryLayout["Creature.Profession"]);
            result.ProfessionDescription = Configuration.Instance.GetProfessionDescription(professionId);
            
            return result;
        }

		protected string ReadFirstName(int address)
		{
            string result = this.memoryAccess.ReadString(address);
            // Capitalizes the first letter. Strings of length 0 or 1 are returned unchanged.
            if (result.Length > 1) { result = result.Substring(0, 1).ToUpper() + result.Substring(1); }
            return result;
		}

		protected string ReadLastName(int address)
		{
			StringBuilder name = new StringBuilder();
			// Up to 7 word indexes of 4 bytes each, from +0x00 to +0x18. A -1 ends the name early.
			// Each index selects a 4-byte pointer in the translation table, so index 12 reads
			// table + 48. Parts are joined with no separator.
			for (int i = 0; i < 7; i++) {
				int translationIndex = this.memoryAccess.ReadInt32(address + i * 4);
				if (translationIndex == -1) { break; }
				
                int languagePtr = this.memoryAccess.ReadInt32(this.actualDwarfTranslationTable + translationIndex * 4);
				
                name.Append(this.memoryAccess.ReadString(languagePtr));
			}

            string result = name.ToString();
            if (result.Length > 1) { return result.Substring(0, 1).ToUpper() + result.Substring(1); }
            return result;
		}


		/// <summary>
		/// The vector holds its start pointer at +4 and its end pointer at +8, each element being a
		/// 4-byte value. start == end yields nothing; 0x40 bytes yield 16 items.
		/// </summary>
		protected IEnumerable<int> EnumerateVector(int address)
		{
			int start = this.memoryAccess.ReadInt32(address + 0x04);
			int end = this.memoryAccess.ReadInt32(address + 0x08);

			for (int ptr = start; ptr < end; ptr += 4) { yield return this.memoryAccess.ReadInt32(ptr); }
		}

		protected SkillCollection ReadSkills(int address)
		{
			List<Skill> skills = new List<Skill>();

			foreach (int ptr in this.EnumerateVector(address)) {
				// A skill record holds three 16-bit fields: id at +0, points at +2, level at +4.
				// Skill takes level before points.
				short skillId = this.memoryAccess.ReadShort(ptr);
				short skillPts = this.memoryAccess.ReadShort(ptr + 0x02);
				short skillLvl = this.memoryAccess.ReadShort(ptr + 0x04);
				skills.Add(new Skill(Configuration.Instance.GetSkillDescription(skillId), skillLvl, skillPts));
			}
			return new SkillCollection(skills);
		}

		protected Labors ReadLabors(int address)
		{
			// The 102 labor bytes are copied raw. WriteDwarf writes Labors.Data back to the same
			// offset.
			return new Labors(this.memoryAccess.ReadMemory(address, 102));
		}

		protected Dwarf ReadDwarf(int address)
		{
			return new Dwarf(address, this.memoryAccess.ReadInt32(address + this.memoryLayout["Creature.ID"]))
			{
				FirstName = this.ReadFirstName(address + this.memoryLayout["Creature.FirstName"]),
				NickName = this.memoryAccess.ReadString(address + this.memoryLayout["Creature.NickName"]),
				LastName = this.ReadLastName(address + this.memoryLayout["Creature.LastName"]),
                Profession = this.ReadProfession(address),
				Strength = this.memoryAccess.ReadInt32(address + this.memoryLayout["Creature.Strength"]),
				Agility = this.memoryAccess.ReadInt32(address + this.memoryLayout["Creature.Agility"]),
				Toughness = this.memoryAccess.ReadInt32(address + this.memoryLayout["Creature.Toughness"]),
				Skills = this.ReadSkills(address + this.memoryLayout["Creature.SkillVector"]),
				Labors = this.ReadLabors(address + this.memoryLayout["Creature.Labors"])
			};
		}

        int actualDwarfRaceId = -1;
        int actualLanguageTable = -1;
        int actualDwarfTranslationTable = -1;

		public IList<Dwarf> ReadDwarfs()
        {
            try
            {
                // The game stays suspended for the whole read so the creature vector and records
                // are read as one consistent snapshot. The finally block resumes it even if a read
                // throws.
                this.Suspend();

                this.UpdateMemoryReferences();

                List<Dwarf> dwarfs = new List<Dwarf>();
                // Each element is a pointer to a creature record; only those passing IsValidDwarf
                // are read.
                foreach (int address in this.EnumerateVector(this.memoryLayout["CreatureVector"])) { if (this.IsValidDwarf(address)) { dwarfs.Add(this.ReadDwarf(address)); } }

                return dwarfs;
            }
            finally
            {
                this.Resume();
                // Not sure why but the game gets "stuck" with one additional suspend. 
                this.Resume();
            }
		}

		/// <summary>
		/// Only the nickname, custom profession and labors are written. Names, attributes and
		/// skills are read-only.
		/// </summary>
		protected void WriteDwarf(Dwarf dwarf)
		{
			this.memoryAccess.WriteString(dwarf.Address + this.memoryLayout["Creature.NickName"], dwarf.NickName);
			this.memoryAccess.WriteString(dwarf.Address + this.memoryLayout["Creature.CustomProfession"], dwarf.Profession.CustomProfessionName);

			this.memoryAccess.WriteMemory(dwarf.Address + this.memoryLayout["Creature.Labors"], dwarf.Labors.Data);
		}

		public void WriteDwarfs(IList<Dwarf> dwarfs)
		{
            try
            {
                this.Suspend();

                this.UpdateMemoryReferences();

                foreach (Dwarf dwarf in dwarfs) { this.WriteDwarf(dwarf); }
            }
            finally
            {
                this.Resume();
            }
		}
	}
}
