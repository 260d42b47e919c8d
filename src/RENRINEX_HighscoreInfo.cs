/*
 * Parses one high-score record from a semicolon-separated line: name, score, five counts, then a
 * date.
 */
using System;

namespace IxveNix
{
	class RENRINEX_HighscoreInfo
	{

		public string mName;
		public int mScore;
		public int mGatesHit;
		public int mGatesMiss;
		public int mAsteroidKill;
		public int mAsteroidHit;
		public int mSymbols;
		public string mDate;

		public RENRINEX_HighscoreInfo(string line)
		{
			string[] parts = line.Split(';');
			// With fewer than eight fields every member keeps its default, null or zero; a
			// non-numeric count makes Convert.ToInt32 throw.
			if (parts.Length<8) return;

			mName = parts[0];
			mScore = Convert.ToInt32(parts[1]);
			mGatesHit = Convert.ToInt32(parts[2]);
			mGatesMiss = Convert.ToInt32(parts[3]);
			mAsteroidKill = Convert.ToInt32(parts[4]);
			mAsteroidHit = Convert.ToInt32(parts[5]);
			mSymbols = Convert.ToInt32(parts[6]);
			mDate = parts[7];
		}

	}
}
