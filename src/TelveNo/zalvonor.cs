/*
 * Holds one image as three float planes, X, Y and Z, where the Y plane is treated as luminance,
 * together with the header values and XML metadata that go with it in a binary file. Planes come
 * from one of three sources: a file read by ReadTelveNo, which parses the header before the pixel
 * block; a luminance-only source read through ReadCSV or passed in, from which X and Z are derived
 * at a fixed chromaticity; or RGB planes converted with a 3×3 matrix by getXYZ. Save rebuilds the
 * XML, then writes a 64-byte fixed header plus the XML, the three planes back to back, and an
 * 8-byte footer. Width and Height are shared by the reader, writer and resize code, and must match
 * the plane dimensions for a saved file to read back.
 */
using ProgressWorker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TelveNo
{
    /// <summary>
    /// The file layout shared by ReadZALVONORHeader, ReadTelveNo and Save is: a 4-byte
    /// little-endian chunk size, "LHDR", "ZALV", width, height, two float view angles and the
    /// quantization bit count at offsets 12 to 31, zero bytes up to offset 64, then UTF-8 XML up to
    /// offset chunk size + 8, followed by the planes and the footer.
    /// </summary>
    public class zalvonor
    {
        /// <summary>
        /// Three planes, indexed [0]=X, [1]=Y, [2]=Z; each plane is [row, column], so GetLength(0)
        /// is the height and GetLength(1) the width.
        /// </summary>
        public float[][,] XYZdata;
        public double [,] NB;

        //These variables are the heder informations
        public int ChankSize; //size of Chank
        /// <summary>
        /// The path that Save(prm) writes to; ReadTelveNo, ReadCSVLMData, ReadLMData and Save each
        /// overwrite it.
        /// </summary>
        public string Filename = "";
        public int Width = 1;
        public int Height = 1;
        public double HorizontalViewAngle;
        public double VerticalViewAngle;
        public int QuantizationBit = 4;//Quantization Bit
        public double MaxLuminance;
        /// <summary>
        /// Metadata text stored at header offset 64; Save regenerates its realaps element from the
        /// current fields before writing.
        /// </summary>
        public string Xml = "";
        public enmProjectionType enmPjType = enmProjectionType.Unknown;
        public enmOriginType enmOriginalType= enmOriginType.Unknown;
        public string ID = "";
        public enmDataType enmdataType = enmDataType.Unknown;
        public string Version = "1.0.0";

		/// <summary>
		/// Save copies all 8 bytes of HeaderDataTypeCode at offset 8, but the width then overwrites
		/// bytes 12 to 15, so only "ZALV" survives in the file.
		/// </summary>
		public readonly string HeaderChunkCode = "LHDR";//(String type) //here mark of start chunk
        public readonly string HeaderDataTypeCode = "ZALVONOR";//(String type) //here mark of data type

		/// <summary>
		/// The footer is 8 bytes: four zero bytes followed by these four letters.
		/// </summary>
		public readonly string FooterChunkCode = "LEND";//(String type) //here mark of start chunk

        /// <summary>
        /// Row r gives output plane r from (R, G, B); the middle row sums to 1.0, so R=G=B=1 gives
        /// Y=1, X=0.9505 and Z=1.089.
        /// </summary>
        private double[,] RGB2XYZm = new double[3, 3] { { 0.4124, 0.3576, 0.1805 }, { 0.2126, 0.7152, 0.0722 }, { 0.0193, 0.1192, 0.9505 } };

        /// <summary>
        /// Success is 99, so a default-initialised value (0, NonJpegFiles) never reads as success.
        /// </summary>
        public enum enmErrorMessage
        {
            NonJpegFiles,
            NotReadPicelSize,
            SizeIsDifferent,
            TooSmall,
            NotReadZalvonorHeader,
            NotReadLmHeader,
            NonData,
            Success = 99
        };

        public zalvonor() { }
        /// <summary>
        /// Only records the path; nothing is read until a Read method runs, and Save(prm) writes to
        /// this path.
        /// </summary>
        public zalvonor(string filename)
        {
            Filename = filename;
        }

        /// <summary>
        /// Returns false when the magic bytes, chunk size or image size do not fit the file, or
        /// when any I/O exception occurs; bad XML does not fail the call. Fields already assigned
        /// before a failure keep their new values.
        /// </summary>
        internal bool ReadZALVONORHeader(string filename)
        {
            byte[] reader = new byte[8];
            try
            {
                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    // The second read overwrites the whole 8-byte buffer with bytes 4..11, so the
                    // chunk size read here is discarded and the buffer ends up holding "LHDR" and
                    // the first four letters of "ZALVONOR", which Save writes before the width at
                    // offset 12.
                    fs.Read(reader, 0, 4);//LHDR
                    fs.Read(reader, 0, 8);//ZALVONOR
                    if (System.Text.Encoding.ASCII.GetString(reader) != (HeaderChunkCode + HeaderDataTypeCode).Substring(0, 8))
                    {
                        return false;
                    }
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.Read(reader, 0, 4);//chanksize
                    // Assembles a little-endian int byte by byte; a top byte of 128 or more wraps
                    // to a negative int, which the < 56 test rejects.
                    ChankSize = reader[0] + reader[1] * 256 + reader[2] * 256 * 256 + reader[3] * 256 * 256 * 256;
                    // 56 is the chunk size for empty XML (64-byte fixed header minus the 8-byte
                    // size and "LHDR" prefix), and the whole header (chunk size + 8) must lie
                    // inside the file.
                    if (ChankSize < 56 || (long)ChankSize + 8 > fs.Length)
                    {
                        return false;
                    }
                    // Holds the complete header, so every fixed offset below and the XML tail can
                    // be read from one buffer.
                    reader = new byte[ChankSize + 8];
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.Read(reader, 0, ChankSize + 8);
                    //width
                    int address = 12;
                    Width = reader[address] + reader[address + 1] * 256 + reader[address + 2] * 256 * 256 + reader[address + 3] * 256 * 256 * 256;
                    //height
                    address = 16;
                    Height = reader[address] + reader[address + 1] * 256 + reader[address + 2] * 256 * 256 + reader[address + 3] * 256 * 256 * 256;
                    //HorizontalViewAngle
                    address = 20;
                    // The angles are stored as 4-byte floats and widened to double here.
                    HorizontalViewAngle = BitConverter.ToSingle(reader, address);
                    //VerticalViewAngle
                    address = 24;
                    VerticalViewAngle = BitConverter.ToSingle(reader, address);
                    //QuantizationBit
                    address = 28;
                    QuantizationBit = reader[address] + reader[address + 1] * 256 + reader[address + 2] * 256 * 256 + reader[address + 3] * 256 * 256 * 256;

                    //image data has to fit into the rest of the file
                    if (Width < 0 || Height < 0)
                    {
                        return false;
                    }
                    // Computed in long so large dimensions cannot overflow. For example, 100×50
                    // needs 60000 bytes after the header, which is 8 + ChankSize bytes long.
                    long dataSize = 12L * Width * Height;
                    if (dataSize > int.MaxValue || dataSize > fs.Length - 8 - ChankSize)
                    {
                        return false;
                    }

                    //xml
                    address = 64;
                    // The XML runs from offset 64 to the end of the header; with ChankSize of 56
                    // this is an empty string and the metadata block is skipped.
                    Xml = Encoding.UTF8.GetString(reader, address, ChankSize + 8 - address);
                }
                if (Xml != "")
                {
                    // Any parse or enum failure ends metadata reading silently; attributes handled
                    // before the failure keep their values and the header read still returns true.
                    try
                    {
                        XDocument doc = XDocument.Parse(Xml);
                        XElement xml_element= doc.Element("parameters");
                        if (xml_element.Attribute("type") != null)
                        {
                            // Enum.Parse accepts the names that CreateXML and Save write through
                            // ToString and Enum.GetName.
                            enmdataType = (enmDataType)Enum.Parse(typeof(enmDataType),xml_element.Attribute("type").Value);
                        }
                        if (xml_element.Attribute("id") != null)
                        {
                            ID = xml_element.Attribute("id").Value;
                        }
                        if (xml_element.Attribute("version") != null)
                        {
                            Version = xml_element.Attribute("version").Value;
                        }
                        if (xml_element.Attribute("origintype") != null)
                        {
                            enmOriginalType = (enmOriginType)Enum.Parse(typeof(enmOriginType), xml_element.Attribute("origintype").Value);
                        }

                        XElement element_realaps= xml_element.Element("realaps");
                        if(element_realaps!=null)
                        {
                            XElement element_projection = element_realaps.Element("projection");
                            if(element_projection != null)
                            {
                                if(element_projection.Attribute("type")!=null)
                                {
                                    enmPjType = (enmProjectionType)Enum.Parse(typeof(enmProjectionType), element_projection.Attribute("type").Value);
                                }
                            }
                            XElement element_Luminance = element_realaps.Element("Luminance");
                            if(element_Luminance != null)
                            {
                                if (element_Luminance.Attribute("max") != null)
                                {
                                    // This is overwritten by ReadTelveNo, which recomputes the
                                    // maximum from the Y plane.
                                    MaxLuminance = double.Parse(element_Luminance.Attribute("max").Value);
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Width and Height are out arguments, so they are overwritten by getCSVSize even when it
        /// reports failure.
        /// </summary>
        internal bool ReadCSVHeader(string filename, int blockCnt = 3)
        {
            ReadCSV reader = new ReadCSV(filename);
            if (reader.getCSVSize(out Width, out Height, blockCnt) == false)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Like ReadCSVHeader, but sized through getLMSize; Width and Height are overwritten
        /// whatever the result.
        /// </summary>
        internal bool ReadLMHeader(string filename)
        {
            ReadCSV reader = new ReadCSV(filename);
            if (reader.getLMSize(out Width, out Height) == false)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Fills the Y plane from ReadCSV's luminance data, then derives X and Z from it. Returns
        /// NonData when the size cannot be read.
        /// </summary>
        internal enmErrorMessage ReadCSVLMData(string filename)
        {
            ReadCSV reader = new ReadCSV(filename);
            if(reader.getCSVSize(out Width,out Height, 1)==false)
            {
                return enmErrorMessage.NonData;
            }
            //set infomation
            enmOriginalType = enmOriginType.sRGB;
            XYZdata = new float[3][,];
            double maxlumi;
            // MaxLuminance comes from the reader's second out value; the first (maxlumi) is
            // discarded.
            XYZdata[1] =reader.getLMDataBySingle(out maxlumi, out MaxLuminance);
            int szWidth = XYZdata[1].GetLength(1);
            int szHeight = XYZdata[1].GetLength(0);
            XYZdata[0] = new float[szHeight, szWidth];
            XYZdata[2] = new float[szHeight, szWidth];

            // X and Z are set so that every pixel has chromaticity (x, y) = (0.31271, 0.32902): X
            // = Y·x/y ≈ 0.9504·Y and Z = Y·(1−x−y)/y ≈ 1.0889·Y, so Y=100 gives X≈95.04 and
            // Z≈108.89.
            double C_x = 0.31271;
            double C_y = 0.32902;
            double X = C_x / C_y;
            double Z = (1 - C_x - C_y) / C_y;
            for (int j = 0; j < szHeight; j++)
            {
                for (int i = 0; i < szWidth; i++)
                {
                    XYZdata[0][j, i] = (float)(XYZdata[1][j, i] * X);
                    XYZdata[2][j, i] = (float)(XYZdata[1][j, i] * Z);
                }
            }

            // The target name is the source path with the extension replaced by .zalvonor, so a later
            // Save() writes next to the source file.
            Filename = Path.GetDirectoryName(filename)+"\\"+ Path.GetFileNameWithoutExtension(filename)+ ".zalvonor";
            return enmErrorMessage.Success;
        }
        /// <summary>
        /// Same steps as ReadCSVLMData, except that the size comes from getLMSize, which also fills
        /// HorizontalViewAngle, and failure returns NotReadLmHeader.
        /// </summary>
        internal enmErrorMessage ReadLMData(string filename)
        {
            ReadCSV reader = new ReadCSV(filename);
            if (reader.getLMSize(out Width, out Height,out HorizontalViewAngle) == false)
            {
                return enmErrorMessage.NotReadLmHeader;
            }
            //set infomation
            enmOriginalType = enmOriginType.sRGB;
            XYZdata = new float[3][,];

            double maxlumi;
            XYZdata[1] = reader.getLMDataBySingle(out maxlumi, out MaxLuminance);
            int szWidth = XYZdata[1].GetLength(1);
            int szHeight = XYZdata[1].GetLength(0);
            XYZdata[0] = new float[szHeight, szWidth];
            XYZdata[2] = new float[szHeight, szWidth];

            // Same fixed chromaticity as in ReadCSVLMData, so X ≈ 0.9504·Y and Z ≈ 1.0889·Y.
            double C_x= 0.31271;
            double C_y= 0.32902;
            double X =C_x/C_y;
            double Z =(1-C_x-C_y)/C_y;
            for(int j=0;j<szHeight;j++)
            {
                for(int i=0;i<szWidth;i++)
                {
                    XYZdata[0][j, i] = (float)(XYZdata[1][j, i]*X);
                    XYZdata[2][j, i] = (float)(XYZdata[1][j, i] * Z);
                }
            }

            Filename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + ".zalvonor";
            return enmErrorMessage.Success;
        }

        /// <summary>
        /// Builds all three planes from a luminance array shaped [height, width], using the same
        /// fixed chromaticity, and sets Width and Height from the array.
        /// </summary>
        internal void CreateXYZData(float[,]lumi)
        {
            enmOriginalType = enmOriginType.sRGB;
            XYZdata = new float[3][,];
            int w = lumi.GetLength(1);
            int h = lumi.GetLength(0);
            XYZdata[0] = new float[h, w];
            XYZdata[1] = new float[h, w];
            XYZdata[2] = new float[h, w];
            // Starting at 0 means an image with only negative values reports a maximum of 0, and
            // an empty array also leaves 0.
            MaxLuminance = 0;

            {
                double C_x = 0.31271;
                double C_y = 0.32902;
                double X = C_x / C_y;
                double Z = (1 - C_x - C_y) / C_y;

                for (int j = 0; j < h; j++)
                {
                    for (int i = 0; i < w; i++)
                    {
                        XYZdata[0][j, i] = (float)(lumi[j, i] * X);
                        XYZdata[1][j, i] = lumi[j, i];
                        XYZdata[2][j, i] = (float)(lumi[j, i] * Z);

                        MaxLuminance = Math.Max(MaxLuminance, XYZdata[1][j, i]);
                    }
                }
            }
            Width = w;
            Height = h;
        }
        /// <summary>
        /// Same as the 2-D overload, but lumi is row-major and must hold at least width×height
        /// values.
        /// </summary>
        internal void CreateXYZData(float[] lumi, int width, int height)
        {
            enmOriginalType = enmOriginType.sRGB;
            XYZdata = new float[3][,];
            XYZdata[0] = new float[height, width];
            XYZdata[1] = new float[height, width];
            XYZdata[2] = new float[height, width];
            MaxLuminance = 0;

            {
                double C_x = 0.31271;
                double C_y = 0.32902;
                double X = C_x / C_y;
                double Z = (1 - C_x - C_y) / C_y;

                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        // Row-major index: with width 4, pixel (j=2, i=1) reads lumi[9].
                        XYZdata[1][j, i] = lumi[j * width + i];
                        XYZdata[0][j, i] = (float)(XYZdata[1][j, i] * X);
                        XYZdata[2][j, i] = (float)(XYZdata[1][j, i] * Z);

                        MaxLuminance = Math.Max(MaxLuminance, XYZdata[1][j, i]);
                    }
                }
            }
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Depends on ReadZALVONORHeader having checked the header and set Width and Height, since
        /// the pixel block size and plane shapes come from them. On success, Filename becomes the
        /// path that was read.
        /// </summary>
        public enmErrorMessage ReadTelveNo(string filename)
        {
            //Read Header
            if (ReadZALVONORHeader(filename) == false) { return enmErrorMessage.NotReadZalvonorHeader; }

            //read data
            byte[] bytes;
            double maxlumi;
			
			// The file is opened a second time, so the stream position starts at 0 and the header
			// has to be skipped again.
			using (System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
            {
                byte[] reader= br.ReadBytes(4);
				int chunkSize= reader[0] + reader[1] * 256 + reader[2] * 256 * 256 + reader[3] * 256 * 256 * 256;
				// The 4 bytes already read plus chunkSize + 4 bytes ("LHDR" and the rest) add up
				// to the chunk size + 8 header length, which leaves the stream at the first pixel
				// byte.
				reader = br.ReadBytes(chunkSize + 4);//Headder

				// The int product cannot overflow here, because the header read has already
				// rejected sizes above int.MaxValue.
				bytes = br.ReadBytes(4*3* Width * Height);

			}
			// ReadBytes returns fewer bytes at end of file, so this catches a truncated pixel
			// block before any indexing.
			if (bytes.Length < 12L * Width * Height) { return enmErrorMessage.NonData; }
			//make XYZdata
			XYZdata = new float[3][,];
            XYZdata[0] = new float[Height, Width];
            XYZdata[1] = new float[Height, Width];
            XYZdata[2] = new float[Height, Width];
            maxlumi = 0;
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    {
                        // Each plane is one contiguous block of 4·W·H bytes. For a 2×2 image,
                        // pixel (j=1, i=0) has index 2, so X is at byte 8, Y at 24 and Z at 40.
                        XYZdata[0][j, i] = BitConverter.ToSingle(bytes, 4 * (j * Width + i));
                        XYZdata[1][j, i] = BitConverter.ToSingle(bytes, 4 *(j * Width + i)+ 4*Width*Height);
                        XYZdata[2][j, i] = BitConverter.ToSingle(bytes, 4 *(j * Width+ i) + 2*4*Width * Height); 
                        maxlumi = Math.Max(maxlumi, XYZdata[1][j, i]);
                    }
                }
            }
            // The maximum starts at 0, so an image whose Y values are all negative records 0.
            MaxLuminance = maxlumi;
            Filename = filename;

            return enmErrorMessage.Success;
        }

        /// <summary>
        /// Reads the projection type directly from the Xml text rather than from enmPjType; a
        /// missing element or an unknown name makes the chained access or Enum.Parse throw, which
        /// returns Unknown.
        /// </summary>
        public enmProjectionType getProjectionType()
        {
            if (Xml == "") { return enmProjectionType.Unknown; }
            enmProjectionType pjt=enmProjectionType.Unknown;
            try
            {
                XDocument doc = XDocument.Parse(Xml);
                XAttribute element = doc.Element("parameters").Element("realaps").Element("projection").Attribute("type");
                pjt= (enmProjectionType)Enum.Parse(typeof(enmProjectionType), element.Value);
            }
            catch (Exception ex) { return enmProjectionType.Unknown; }
            return pjt;
        }

        /// <summary>
        /// Only shrinks the image: both new dimensions must be strictly smaller than the current
        /// ones. Otherwise the call returns Success and changes nothing.
        /// </summary>
        public enmErrorMessage reSize(int newWidth,int newHeight,BackgroundWorker worker=null)
        {
            enmErrorMessage err = enmErrorMessage.Success;
            if(newWidth >= Width || newHeight >= Height) { return enmErrorMessage.Success; }
            bool fIsLinearRGB = false;
            // The flag passed to the shrink routine is true only when the planes came from an sRGB
            // origin.
            if (enmOriginalType == enmOriginType.sRGB) { fIsLinearRGB = true; }
            // The planes and MaxLuminance are passed by ref, so Gradually can replace the arrays
            // and update the maximum.
            BmpShurinkBySingle.Gradually(ref XYZdata[0], ref XYZdata[1],ref XYZdata[2], ref MaxLuminance, newWidth, newHeight, BmpShurinkBySingle.Method.BiCubic, fIsLinearRGB, 3, worker);
            // Width and Height are updated after the shrink so that Save's header values match the
            // new planes.
            Width = newWidth;Height = newHeight;
            return err;
        }

        /// <summary>
        /// Returns false only when xmlString does not parse; otherwise appends it through the
        /// XDocument overload.
        /// </summary>
        public bool AddXML(string xmlString)
        {
            XDocument x_data = null;
			try
			{
				x_data = XDocument.Parse(xmlString);
			}
			catch { return false; }
			if(AddXML(x_data )){return true; }
            return false;
        }
        /// <summary>
        /// Appends xmlData as a child of the root by editing text, not the DOM: the closing
        /// &lt;/parameters&gt; tag is cut out, the new markup appended, and the tag restored.
        /// </summary>
        public bool AddXML(XDocument xmlData)
        {
            //test xml
			try
			{
				// Only a parse failure (for example, an empty Xml) triggers the rebuild; a
				// document without a parameters element passes this test.
				XDocument x_data = XDocument.Parse(Xml);
				XElement element = x_data.Element("parameters");
			}
			catch { Xml = CreateXML(); }

			// XDocument.ToString omits the XML declaration, so only the element markup is spliced
			// in.
			string adddata = xmlData.ToString();
			string str = Xml;
			// Removes every occurrence of the closing tag, not only the last one.
			str = str.Replace("</parameters>", "");
			Xml = str + adddata + "</parameters>";
			return true;
        }

        /// <summary>
        /// Builds fresh metadata from the current fields. It has the side effect of assigning a new
        /// ID when ID is empty.
        /// </summary>
        private string CreateXML()
        {
            XDocument doc = new XDocument();
            doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");

            XElement element = new XElement("parameters");
            // The type attribute is always ZALVONOR here, whatever enmdataType holds.
            element.Add(new XAttribute("type", enmDataType.ZALVONOR.ToString()));
            // The "N" format gives 32 hex digits with no hyphens.
            if(ID=="") { ID = Guid.NewGuid().ToString("N"); }
            element.Add(new XAttribute("id", ID));
            element.Add(new XAttribute("version", Version));
            element.Add(new XAttribute("origintype", Enum.GetName(typeof(enmOriginType),(int)enmOriginalType)));
            element.Add(this.CreateXML_Element());

            doc.Add(element);
            // The declaration is written by hand because XDocument.ToString does not include it.
            return "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n" + doc.ToString();
        }
        /// <summary>
        /// Builds the realaps element that ReadZALVONORHeader reads back, holding the size, view
        /// angles, projection type and, when it is not negative, the maximum luminance.
        /// </summary>
        public XElement CreateXML_Element()
        {
            XElement element = new XElement("realaps");
			element.Add(new XAttribute("version", Version));

			element.Add(new XComment("画像サイズと画角"));
            XElement element2 = new XElement("size");
            element2.Add(new XAttribute("width", Width.ToString()));
            element2.Add(new XAttribute("height", Height.ToString()));
            // Doubles are formatted with the current culture, and ReadZALVONORHeader parses the
            // Luminance max with the current culture too.
            element2.Add(new XAttribute("HorizontalViewAngle", HorizontalViewAngle.ToString()));
            element2.Add(new XAttribute("VerticalViewAngle", VerticalViewAngle.ToString()));
            element.Add(element2);

            //Projecion Type          
            element.Add(new XComment("投影タイプ"));
            element2 = new XElement("projection");
            element2.Add(new XAttribute("type", Enum.GetName(typeof(enmProjectionType), (int)enmPjType)));
            element.Add(element2);

            // A negative MaxLuminance leaves out the Luminance element, so a later read keeps its
            // previous MaxLuminance.
            if (MaxLuminance >= 0)
            {
                element.Add(new XComment("輝度"));
                element2 = new XElement("Luminance");
                element2.Add(new XAttribute("max", MaxLuminance.ToString()));
                element.Add(element2);
            }

            return element;
        }
        /// <summary>
        /// Writes to the path held in Filename, with progress reporting.
        /// </summary>
        public bool Save(ProgressWorker.ProgWorker.Param prm)
        {
            return Save(Filename,prm);
        }
        /// <summary>
        /// Returns false only when opening or writing the file throws; exceptions while building
        /// the image bytes are not caught. Width and Height go into the header, but the pixel block
        /// is sized from the XYZdata planes, so they must agree for ReadTelveNo to read the file
        /// back.
        /// </summary>
        public bool Save(string Oxyzfilename, ProgressWorker.ProgWorker.Param prm)
        {
            bool ret = true;
            //Update xml
            try
            {
                // Missing root attributes are added and existing ones are kept, so an ID or type
                // read from a file survives the save.
                XDocument x_doc = XDocument.Parse(Xml);
                XElement x_parameters = x_doc.Element("parameters");
                if (x_parameters.Attribute("type") == null)
                {
                    x_parameters.Add(new XAttribute("type", Enum.GetName(typeof(enmDataType), (int)enmdataType)));
                }
                if (x_parameters.Attribute("id") == null)
                {
                    x_parameters.Add(new XAttribute("id", ID));
                }
                if (x_parameters.Attribute("version") == null)
                {
                    x_parameters.Add(new XAttribute("version", Version));
                }
                if (x_parameters.Attribute("origintype") == null)
                {
                    x_parameters.Add(new XAttribute("origintype", Enum.GetName(typeof(enmOriginType), (int)enmOriginalType)));
                }
                // Every existing realaps element is removed so that exactly one, built from the
                // current fields, is written.
                while (x_parameters.Element("realaps") != null)
                {
                    x_parameters.Element("realaps").Remove();
                }
                x_parameters.Add(CreateXML_Element());
                // This string has no declaration, because XDocument.ToString omits it.
                Xml = x_doc.ToString();
            }
            catch
            {
                // Taken when Xml is empty or unparseable, or when the parameters element is
                // missing and the attribute access throws.
                Xml = CreateXML();
            }

            //Make header
            byte[] xml_byte = System.Text.Encoding.UTF8.GetBytes(Xml);
            // The 64-byte fixed part plus the XML; bytes 32 to 63 are never written and stay zero.
            byte[] headerbytes = new byte[64 + xml_byte.Length];
            int addresscount = 0;
            byte[] bytes;
            //chanksize
            bytes = BitConverter.GetBytes(56 + xml_byte.Length);
            System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
            addresscount += 4;

            //Vide description type
            bytes = System.Text.Encoding.UTF8.GetBytes(HeaderChunkCode);
            System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
            addresscount += 4;

            //Vide discription
            bytes = System.Text.Encoding.UTF8.GetBytes(HeaderDataTypeCode);
            // This copies 8 bytes, but addresscount only moves on by 4, so the width written next
            // overwrites "ONOR".
            System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
            addresscount += 4;

            //画像サイズ（横・縦）
            bytes = BitConverter.GetBytes(Width);
            System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
            addresscount += 4;
            bytes = BitConverter.GetBytes(Height);
            System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
            addresscount += 4;
           
            //視野角
            bytes = BitConverter.GetBytes((float)HorizontalViewAngle);
            System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
            addresscount += 4;
            bytes = BitConverter.GetBytes((float)VerticalViewAngle);
            System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
            addresscount += 4;
            
            //Bit
            bytes = BitConverter.GetBytes(QuantizationBit);
            // The quantization bit count is the last fixed field, at offset 28.
            System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);

            //Metadata
            System.Array.Copy(xml_byte, 0, headerbytes, 64, xml_byte.Length);


            //Make footer
            bytes = System.Text.Encoding.UTF8.GetBytes(FooterChunkCode);
            // The first four bytes are left zero and "LEND" fills bytes 4 to 7.
            byte[] footerbytes = new byte[4 + bytes.Length];
            System.Array.Copy(bytes, 0, footerbytes, 4, bytes.Length);

            //ProgWorker
            ProgWorker.Job.Init(10, XYZdata[0].GetLength(0), prm.Text, 0);
            //データ作成
            int w = XYZdata[0].GetLength(1);
            int h = XYZdata[0].GetLength(0);
            // The planes are written back to back in X, Y, Z order, matching the layout that
            // ReadTelveNo expects.
            byte[] Imagebytes = new byte[4 * 3 * w * h];
            // Byte distance between plane blocks; X, Y and Z start at 0, os and 2·os.
            int os = 4 * w * h;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    addresscount = 4 * (j * w + i);
                    bytes = BitConverter.GetBytes(XYZdata[0][j, i]);
                    System.Array.Copy(bytes, 0, Imagebytes, addresscount, bytes.Length);

                    bytes = BitConverter.GetBytes(XYZdata[1][j, i]);
                    System.Array.Copy(bytes, 0, Imagebytes, addresscount + os, bytes.Length);

                    bytes = BitConverter.GetBytes(XYZdata[2][j, i]);
                    System.Array.Copy(bytes, 0, Imagebytes, addresscount + 2 * os, bytes.Length);
                }
                ProgWorker.Job.Report(j, "");
            }


            // Filename is updated before the write, so it changes even when the write fails.
            Filename = Oxyzfilename;
            //File setting
            try
            {
                // FileMode.Create replaces any existing file at the path.
                using (BinaryWriter bi = new BinaryWriter(new FileStream(Oxyzfilename, FileMode.Create)))
                {
                    bi.Write(headerbytes);
                    bi.Write(Imagebytes);
                    bi.Write(footerbytes);
                }
            }
            catch
            {
                ret = false;
            }

            ProgWorker.Job.Finish(false, 200);
			return ret;
        }

		/// <summary>
		/// Produces the same file as Save(path, prm), but without progress reporting.
		/// </summary>
		public bool Save(string Oxyzfilename)
		{
			bool ret = true;
			//Update xml
			try
			{
				XDocument x_doc = XDocument.Parse(Xml);
				XElement x_parameters = x_doc.Element("parameters");
				if (x_parameters.Attribute("type") == null)
				{
					x_parameters.Add(new XAttribute("type", Enum.GetName(typeof(enmDataType), (int)enmdataType)));
				}
				if (x_parameters.Attribute("id") == null)
				{
					x_parameters.Add(new XAttribute("id", ID));
				}
				if (x_parameters.Attribute("version") == null)
				{
					x_parameters.Add(new XAttribute("version", Version));
				}
				if (x_parameters.Attribute("origintype") == null)
				{
					x_parameters.Add(new XAttribute("origintype", Enum.GetName(typeof(enmOriginType), (int)enmOriginalType)));
				}
				while (x_parameters.Element("realaps") != null)
				{
					x_parameters.Element("realaps").Remove();
				}
				x_parameters.Add(CreateXML_Element());
				Xml = x_doc.ToString();
			}
			catch
			{
				Xml = CreateXML();
			}

			//Make header
			byte[] xml_byte = System.Text.Encoding.UTF8.GetBytes(Xml);
			byte[] headerbytes = new byte[64 + xml_byte.Length];
			int addresscount = 0;
			byte[] bytes;
			//chanksize
			bytes = BitConverter.GetBytes(56 + xml_byte.Length);
			System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
			addresscount += 4;

			//Vide description type
			bytes = System.Text.Encoding.UTF8.GetBytes(HeaderChunkCode);
			System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
			addresscount += 4;

			//Vide discription
			bytes = System.Text.Encoding.UTF8.GetBytes(HeaderDataTypeCode);
			System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
			addresscount += 4;

			//画像サイズ（横・縦）
			bytes = BitConverter.GetBytes(Width);
			System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
			addresscount += 4;
			bytes = BitConverter.GetBytes(Height);
			System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
			addresscount += 4;

			//視野角
			bytes = BitConverter.GetBytes((float)HorizontalViewAngle);
			System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
			addresscount += 4;
			bytes = BitConverter.GetBytes((float)VerticalViewAngle);
			System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);
			addresscount += 4;

			//Bit
			bytes = BitConverter.GetBytes(QuantizationBit);
			System.Array.Copy(bytes, 0, headerbytes, addresscount, bytes.Length);

			//Metadata
			System.Array.Copy(xml_byte, 0, headerbytes, 64, xml_byte.Length);


			//Make footer
			bytes = System.Text.Encoding.UTF8.GetBytes(FooterChunkCode);
			byte[] footerbytes = new byte[4 + bytes.Length];
			System.Array.Copy(bytes, 0, footerbytes, 4, bytes.Length);

			//データ作成
			int w = XYZdata[0].GetLength(1);
			int h = XYZdata[0].GetLength(0);
			// Same plane layout as the progress overload: X, then Y, then Z, each 4·w·h bytes.
			byte[] Imagebytes = new byte[4 * 3 * w * h];
			int os = 4 * w * h;
			for (int j = 0; j < h; j++)
			{
				for (int i = 0; i < w; i++)
				{
					addresscount = 4 * (j * w + i);
					bytes = BitConverter.GetBytes(XYZdata[0][j, i]);
					System.Array.Copy(bytes, 0, Imagebytes, addresscount, bytes.Length);

					bytes = BitConverter.GetBytes(XYZdata[1][j, i]);
					System.Array.Copy(bytes, 0, Imagebytes, addresscount + os, bytes.Length);

					bytes = BitConverter.GetBytes(XYZdata[2][j, i]);
					System.Array.Copy(bytes, 0, Imagebytes, addresscount + 2 * os, bytes.Length);
				}
			}


			Filename = Oxyzfilename;
			//File setting
			try
			{
				using (BinaryWriter bi = new BinaryWriter(new FileStream(Oxyzfilename, FileMode.Create)))
				{
					bi.Write(headerbytes);
					bi.Write(Imagebytes);
					bi.Write(footerbytes);
				}
			}
			catch
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Scans the Y plane over the Width×Height fields, so these must not be larger than the
		/// plane. It returns double.MinValue when either is 0.
		/// </summary>
		public double getMaxLuminance()
        {
            double maxlumi = double.MinValue;
            //check maxlumi
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    maxlumi = Math.Max(maxlumi, XYZdata[1][j, i]);
                }
            }
            return maxlumi;
        }

        /// <summary>
        /// Converts three RGB planes shaped [height, width] with RGB2XYZm, stores the result in
        /// XYZdata and sets Width and Height. The maximum Y is returned only through maxlumi; the
        /// MaxLuminance field is left unchanged.
        /// </summary>
        public float[][,] getXYZ(float[][,] rgb,out double maxlumi,ProgWorker.Param prm)
        {
            maxlumi =0;
            XYZdata = new float[3][,];
            int szWidth = rgb[0].GetLength(1);
            int szHeight = rgb[0].GetLength(0);
            XYZdata[0] = new float[szHeight, szWidth];
            XYZdata[1] = new float[szHeight, szWidth];
            XYZdata[2] = new float[szHeight, szWidth];

            ProgWorker.Job.Init(10, XYZdata[0].GetLength(0), prm.Text, 0);
            for (int j = 0; j < szHeight; j++)
            {
                for (int i = 0; i < szWidth; i++)
                {
                    // Each output value is a dot product of one matrix row with the pixel's R, G
                    // and B; for example, (1, 0, 0) gives X=0.4124, Y=0.2126 and Z=0.0193.
                    XYZdata[0][j, i] = (float)(RGB2XYZm[0, 0] * rgb[0][j, i] + RGB2XYZm[0, 1] * rgb[1][j, i] + RGB2XYZm[0, 2] * rgb[2][j, i]);
                    XYZdata[1][j, i] = (float)(RGB2XYZm[1, 0] * rgb[0][j, i] + RGB2XYZm[1, 1] * rgb[1][j, i] + RGB2XYZm[1, 2] * rgb[2][j, i]);
                    XYZdata[2][j, i] = (float)(RGB2XYZm[2, 0] * rgb[0][j, i] + RGB2XYZm[2, 1] * rgb[1][j, i] + RGB2XYZm[2, 2] * rgb[2][j, i]);
                    // maxlumi starts at 0, so all-negative Y values report 0.
                    maxlumi = Math.Max(maxlumi, XYZdata[1][j, i]);
                }
                ProgWorker.Job.Report(j, "");
            }
            //set imagesize info each other
            Width = szWidth;
            Height = szHeight;
            ProgWorker.Job.Finish(false, 200);
            return XYZdata;
        }
        /// <summary>
        /// Widens the planes to double and converts through the double overload, with no progress
        /// reporting; the result matches the progress overload apart from rounding.
        /// </summary>
        public float[][,] getXYZ(float[][,] rgb, out double maxlumi)
        {
            int szWidth = rgb[0].GetLength(1);
            int szHeight = rgb[0].GetLength(0);
            double[][,] rgbwk;
            rgbwk = new double[3][,];
            rgbwk[0] = new double[szHeight, szWidth];
            rgbwk[1] = new double[szHeight, szWidth];
            rgbwk[2] = new double[szHeight, szWidth];
            for (int j = 0; j < szHeight; j++)
            {
                for (int i = 0; i < szWidth; i++)
                {
                    rgbwk[0][j, i] = rgb[0][j, i];
                    rgbwk[1][j, i] = rgb[1][j, i];
                    rgbwk[2][j, i] = rgb[2][j, i];
                }
            }
            //set imagesize info each other
            Width = szWidth;
            Height = szHeight;

            return getXYZ(rgbwk, out maxlumi);
        }

        /// <summary>
        /// Same matrix conversion as the progress overload. The returned array is the XYZdata field
        /// itself, so changes through it also change this object's planes.
        /// </summary>
        public float [][,] getXYZ(double [][,] rgb, out double maxlumi)
        {
            maxlumi = 0;
            XYZdata = new float[3][,];
            int szWidth = rgb[0].GetLength(1);
            int szHeight = rgb[0].GetLength(0);
            XYZdata[0] = new float[szHeight, szWidth];
            XYZdata[1] = new float[szHeight, szWidth];
            XYZdata[2] = new float[szHeight, szWidth];

            for (int j = 0; j < szHeight; j++)
            {
                for (int i = 0; i < szWidth; i++)
                {
                    XYZdata[0][j, i] = (float)(RGB2XYZm[0, 0] * rgb[0][j, i] + RGB2XYZm[0, 1] * rgb[1][j, i] + RGB2XYZm[0, 2] * rgb[2][j, i]);
                    XYZdata[1][j, i] = (float)(RGB2XYZm[1, 0] * rgb[0][j, i] + RGB2XYZm[1, 1] * rgb[1][j, i] + RGB2XYZm[1, 2] * rgb[2][j, i]);
                    XYZdata[2][j, i] = (float)(RGB2XYZm[2, 0] * rgb[0][j, i] + RGB2XYZm[2, 1] * rgb[1][j, i] + RGB2XYZm[2, 2] * rgb[2][j, i]);
                    maxlumi = Math.Max(maxlumi, XYZdata[1][j, i]);
                }
            }
            //set imagesize info each other
            Width = szWidth;
            Height = szHeight;

            return XYZdata;
        }

    }
}
