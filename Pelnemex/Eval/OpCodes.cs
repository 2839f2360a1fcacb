/*
 * Defines the numeric codes that name each operation as an int-backed enum. Many operations come
 * in parallel members for different kinds of value, such as Add, AddD; Eq, EqD, EqS; and GetLong,
 * GetDouble, GetString, GetChar. Codes start at 1, so default(OpCodes), which is 0, matches no
 * named member.
 */
namespace Pelnemex.Eval
{
    public enum OpCodes
    {
        /// <summary>
        /// Only Add has an explicit value, and every later member is one more than the one before
        /// it: Sub is 2, Mult is 5, SILong is 16 and AddD is 20. Inserting or reordering a member
        /// therefore shifts the value of every member after it, so new members go at the end to
        /// keep existing codes unchanged.
        /// </summary>
        Add = 1, Sub, Div, LMod, Mult, Eq, Ne, Gt, Gte, Lt, Lte, GetLong, StoreLong, PopLong, PushLong, SILong,
        GIong, UMinus, Halt, AddD, SubD, DivD, MultD, EqD, NeD, GtD, GteD, LtD, LteD, GetDouble, StoreDouble,
        PopDouble, PushDouble, SiDouble, GiDouble, UMinusD, GetString, StoreString, SIString, GIString, GetChar,
        StoreChar, SIChar, GIChar, Concat, EqS, NeS, GtS, GteS, LtS, LteS, Jmp, Jnz, Jz, Int2Num, Num2Str,
        Display, Errorf, Errorm, Redisplay, Mess, FieldType, Hid, Cursor, OpCls, Select, Clear, Delete, Call,
        PopPc, Open, Close, Read, Write, Abs, Asc, ChrS, CvtSS, DateS, Datdif, GetVar, Input, InstrS, Int, Jstr,
        Len, LeftS, Locate, Max, MidS, Min, Mod, Ndays, Null, System, RepCnt, RepIns, RepMax, RepMin, RepSum,
        RightS, Round, SetVar, StrS, StringS, Sqrt, TimeS, UserS, Val, Whatdate, Attr, Box, Clr, Form, GetKey,
		/// <summary>
		/// The 36 GetAmp members run in order from 0 to 9 and then A to Z, so GetAmp0 is 116,
		/// GetAmp9 is 125, GetAmpA is 126 and GetAmpZ is 151.
		/// </summary>
		GetAmp0, GetAmp1, GetAmp2, GetAmp3, GetAmp4, GetAmp5, GetAmp6, GetAmp7, GetAmp8, GetAmp9, GetAmpA, GetAmpB, GetAmpC, GetAmpD, GetAmpE, GetAmpF, GetAmpG, GetAmpH, GetAmpI, GetAmpJ, GetAmpK, GetAmpL, GetAmpM, GetAmpN, GetAmpO, GetAmpP, GetAmpQ, GetAmpR, GetAmpS, GetAmpT, GetAmpU, GetAmpV, GetAmpW, GetAmpX, GetAmpY, GetAmpZ, Pow, PowD, PopString, Unlock, And, Or, Xor, Not, SIChTag, SIStrTag, StoreStrTag, StoreChTag, SilTag, StoreLTag, SidTag, StoreDTag,
		GetStrTag, GetChTag, GiChTag, GIStrTag, GiLTag, GetLTag, GiDTag, GetDTag, TrimS, Print, Output, RegValidate, IsIsbn, IsIssb, OnScreen, IsIn, RepSort, RepCopy, RepFind, Show, RinstrS, CloseAll, Break, RepSortIns, Pdest, OnChange, Lock,
		RoundS, Page, Colum, Soj, Eoj, Sop, Eop, FieldIsRepeated, LinkMenu, FieldLength, RecCopy, Relink, PBreak, OpenFile, TextS, CloseFile,
		CloseAllFiles, PreScan, DayOfWeek, WriteEmpty, Omzet10, IsStopWord, Tag2Field, BeforeS, AfterS, IsolatinToHtml, RecDate, SetFont,
		SetOrientation, SetPaperSize, Name, Milestone, Dialog, Progress, IsModified, YesNo, FieldList, SetWindowTitle, SetStatusbarText,
		CopyFile, DeleteFile, Wait, NoWait, SetLineSpacing, SendMail, EnumValue, IsolatinToCgi, HtmlToIsolatin, IsolatinToUtf, IsIsmn, Launch, SetFontEx,
		SetPrintUnit, WordCreateDocument, PrintImage, WordPrintDocument, SetPaperSizeEx, ReplaceS, WordCreateLabels, OpenUrl, DoubleByte
    }

}
