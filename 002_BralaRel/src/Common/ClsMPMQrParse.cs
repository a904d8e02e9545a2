/*
 * Parses a string of entries, each a two-digit tag, a two-digit decimal length and that many
 * characters, into dic_data for a fixed list of tags. Run clears the dictionary and calls
 * SetTLVData for each tag in turn, each search starting where the previous found value ended, so
 * tags must appear in the order Run lists them. GetTLVData then reads the results, giving "" for
 * any tag not found.
 */
using System;
using System.Collections.Generic;
using static BralaRel.Define.ClsDefine;
using static BralaRel.Define.ClsEnum;
using BralaRel.Data;


using QRCoder;
using System.Drawing.Imaging;


namespace BralaRel.Common
{
	/// <summary>
	/// MPM QR 파싱
	/// </summary>
	class ClsMPMQrParse
	{


		public Dictionary<string, string> dic_data = new Dictionary<string, string>();


		public string GetTLVData(string param_s_key)
		{


			string szkey = string.Empty;

			dic_data.TryGetValue(param_s_key, out szkey);



			if (string.IsNullOrEmpty(szkey))
			{
				szkey = "";
			}

			return szkey;
		}


		/// <summary>
		/// Returns false only for an empty string, since a null string throws before the try;
		/// otherwise true, even when tags are missing. Example: "000201010212" stores 00=01 from
		/// position 0 and 01=12 from position 6.
		/// </summary>
		public bool Run(string param_s_data)
		{


			int endpos = 0;

			dic_data.Clear();

			if (param_s_data.Length <= 0)
			{
				return false;
			}

			try
			{
				endpos = SetTLVData("00", endpos, param_s_data);
				endpos = SetTLVData("01", endpos, param_s_data);
				endpos = SetTLVData("15", endpos, param_s_data);
				endpos = SetTLVData("52", endpos, param_s_data);
				endpos = SetTLVData("53", endpos, param_s_data);
				endpos = SetTLVData("54", endpos, param_s_data);

				endpos = SetTLVData("58", endpos, param_s_data);
				endpos = SetTLVData("59", endpos, param_s_data);
				endpos = SetTLVData("60", endpos, param_s_data);
				endpos = SetTLVData("62", endpos, param_s_data);
				endpos = SetTLVData("63", endpos, param_s_data);
			}
			catch (Exception e)
			{
				ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, e.ToString());
			}

			return true;



		}


		/// <summary>
		/// Returns the index just past the value, or the start position when the tag is absent; a
		/// length that reads as 0 stores nothing and returns the index just past the tag.
		/// </summary>
		public int SetTLVData(string param_s_key, int param_n_start_pos, string param_s_data)
		{
			int nIndex = 0;
			int nDataLength = 0;
			String szValue = string.Empty;

			try
			{
				// The tag is found by stepping over each tag, length and value from the start
				// position, so digits inside a value are never taken as a tag.
				nIndex = FindTag(param_s_data, param_s_key, param_n_start_pos);

				if (nIndex >= 0)
				{

					nIndex = nIndex + param_s_key.Length;
					nDataLength = ClsString.NvlToInt32(ClsString.SubStringB(param_s_data, nIndex, 2, false), 0);




					if (nDataLength > 0)
					{
						szValue = ClsString.SubStringB(param_s_data, nIndex + 2, nDataLength, false);
						Dic_Data_ADD(param_s_key, szValue);

						nIndex = nIndex + 2 + nDataLength;
					}
				}
				else
				{
					// A missing tag keeps the position, so the next tag is searched from the
					// same place.
					nIndex = param_n_start_pos;
				}

			}
			catch (Exception e)
			{
				ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, e.ToString());
			}


			return nIndex;
		}

		/// <summary>
		/// Checks only entry starts: from each it steps 4 characters plus the length, counting a
		/// negative length as 0, and when fewer than 4 characters remain it returns -1.
		/// </summary>
		private int FindTag(string param_s_data, string param_s_key, int param_n_start_pos)
		{
			int nPos = param_n_start_pos;
			while (nPos + 4 <= param_s_data.Length)
			{
				if (ClsString.SubStringB(param_s_data, nPos, 2, false) == param_s_key)
				{
					return nPos;
				}
				nPos = nPos + 4 + Math.Max(ClsString.NvlToInt32(ClsString.SubStringB(param_s_data, nPos + 2, 2, false), 0), 0);
			}
			return -1;
		}

		/// <summary>
		/// Dictionary 에 문자열을 추가.
		/// 기존에 키가 존재하면 덮어 씌움 
		/// </summary>
		/// <param name="param_s_key"></param>
		/// <param name="param_s_value"></param>
		private void Dic_Data_ADD(string param_s_key, string param_s_value)
		{
			if (dic_data.ContainsKey(param_s_key))
			{
				dic_data[param_s_key] = param_s_value;
			}
			else
			{
				dic_data.Add(param_s_key, param_s_value);
			}
		}

		/// <summary>
		/// 전문내용 출력
		/// </summary>
		public void Print_Data()
		{

			// Separators are logged at DEBUG and each pair at INFO, so with a higher set level
			// only the pairs appear.
			ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.FUNC, string.Format("===================================", new object[0]));

			foreach (KeyValuePair<string, string> pair in dic_data)
			{
				string mpmKey = pair.Key;
				string mpmValue = pair.Value;
				ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("KEY [{0}] VALUE[{1}]", mpmKey, mpmValue));
			}

			ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.FUNC, string.Format("===================================", new object[0]));
		}
	}
}
