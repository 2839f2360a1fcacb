namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// Describes the input format of the file which is planned to be imported into Pelnemex databases.
    /// </summary>
    public enum InputFileType
    {
        /// <summary>
        /// LEGACY FORMAT
        /// The export format of Pelnemex Records: An ascii file where each record starts with *001 followed by 
        /// the actual tags for the fields that is present in the record. Tags and stuff. Older versions of 
        /// Pelnemex wrote the files with File Separator characters instead of linefeeds.
        /// </summary>
        PelnemexTaggedFile = 1,

        /// <summary>
        /// The <b>DbaseFile</b> is an export format of data in a database
        /// where each record is in a single line by itself in the file, where 
        /// each field is seperated by some character and each field contains only one type of data.
        /// </summary>
        DbaseFile,

        /// <summary>
        /// An export format like Dbase, but: either with a &lt;nl&gt; after each occurrence of the seperating character
        /// running an <b>INCOMPARIBLE</b> mode, in which the <b>FieldToOccurrence = false</b>, causing the first 
        /// occurrence of a field to be written as fieldname and the following occurrences to be written as $Valuename.
        /// </summary>
        DelimitedFile,

        /// <summary>
        /// An extremely advanced mapping scheme is required to map this format into an Pelnemex Record. Example Data:
        /// "001 7 00123    Manual of template based development
        /// 003 7    ASIN 0-56523-0979-9 $v Leather
        /// 006 7    SKU TB2349 $v 30 [kr]
        /// 011 7    Nature $v Fairytale
        /// "
        /// </summary>
        FixedAsciiFile,

        /// <summary>
        /// This is where pages upon pages of scheme descriptions ought to be given.
        /// </summary>
        PicaFile,

        /// <summary>
        /// LEGACY FORMAT. Not Used!
        /// </summary>
        MarcFile,

        /// <summary>
        /// If you ask the ocelot to supply you with a Picatrix file, 
        /// it will supply one of these files in a Pica database!
        /// </summary>
        OcelotFile,

        /// <summary>
        ///  XmlFile
        /// </summary>
        XmlFile,

        /// <summary>
        /// CDS/ISIS
        /// A window into the ancient open source database formats formats.
        /// </summary>
        CdsIsisFile,

        /// <summary>
        /// The images require an image table. Strange things happens if you import
        /// images into a database, which does not have a file full of images in it.
        /// </summary>
        ImageDirectory,

        /// <summary>
        /// Modes
        /// </summary>
        ModesFile
    }
}
