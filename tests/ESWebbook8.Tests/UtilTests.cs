/*
 * Checks Util helpers and string, XML and object extensions of GarsaLio: image compression under a
 * size limit, MD5 of a file or of a zip's entry, attribute parsing with a default, cleanup of old
 * files, JSON merging, Mixin, XML to JSON, and masking. xUnit builds a new instance for each test,
 * so each test works in a fresh temp directory that Dispose deletes with everything in it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using GarsaLio;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Xunit;

namespace ESWebbook8.Tests
{
    public class UtilTests : IDisposable
    {
        /// <summary>
        /// The initializer runs once per instance, so every test gets its own directory.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Jpeg(string name, int width, int height)
        {
            // The fixed seed makes each image the same on every run. Thousands of random ellipses
            // make it compress poorly, so the large image exceeds the limit.
            var rnd = new Random(1);
            string path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    for (int i = 0; i < 3000; i++)
                    {
                        using (var brush = new SolidBrush(Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256))))
                        {
                            g.FillEllipse(brush, rnd.Next(width), rnd.Next(height), rnd.Next(5, 60), rnd.Next(5, 60));
                        }
                    }
                }
                bmp.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        [Fact]
        public void CompressImageShrinksAJpegUnderTheLimit()
        {
            long limit = Util.GetFileSizeLimit("100KB");
            string big = Jpeg("big.jpg", 1600, 1200), small = Jpeg("small.jpg", 200, 150);
            // The small file's bytes are kept so the test can show that compression left a file
            // already under the limit untouched.
            byte[] smallBytes = File.ReadAllBytes(small);
            Assert.True(new FileInfo(big).Length > limit);

            Assert.True(Util.CompressImage(big, limit));
            Assert.True(Util.CompressImage(small, limit));

            // The large file must come out non-empty, within the limit and still in JPEG format.
            Assert.InRange(new FileInfo(big).Length, 1, limit);
            using (var img = Image.FromFile(big))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, img.RawFormat.Guid);
            }
            Assert.Equal(smallBytes, File.ReadAllBytes(small));
            // "2GB" equals 2 << 30, so GB is a binary multiple.
            Assert.Equal(2L << 30, Util.GetFileSizeLimit("2GB"));
        }

        [Fact]
        public void ComputeMd5EqualsMd5sum()
        {
            string path = Path.Combine(dir, "hello.txt");
            File.WriteAllText(path, "hello\n");

            // The expected value is the md5sum of the six bytes "hello\n". A missing file throws
            // instead of returning a value.
            Assert.Equal("b1946ac92492d2347c6235b4d2611184", Util.ComputeMd5(path));
            Assert.Throws<FileNotFoundException>(() => Util.ComputeMd5(Path.Combine(dir, "missing.txt")));

            string zip = Path.Combine(dir, "hello.zip");
            using (var zos = new ZipOutputStream(File.Create(zip)))
            {
                zos.PutNextEntry(new ZipEntry("hello.txt"));
                zos.Write(File.ReadAllBytes(path), 0, 6);
            }
            // With true, the hash is taken over the zip's single entry, so it matches the plain
            // file's hash.
            Assert.Equal("b1946ac92492d2347c6235b4d2611184", Util.ComputeMd5(zip, true));
            // Opening with FileShare.None succeeds only if ComputeMd5 has released the zip.
            File.Open(zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void GetAttributeIntKeepsTheDefault()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r x='7' y='a'/>");
            Assert.Equal(7, doc.DocumentElement.GetAttributeInt("x", 1));
            // A value that is not an integer, or a missing attribute, yields the given default.
            Assert.Equal(1, doc.DocumentElement.GetAttributeInt("y", 1));
            Assert.Equal(1, doc.DocumentElement.GetAttributeInt("z", 1));
        }

        [Fact]
        public void DeleteOldFileInDirKeepsNewFiles()
        {
            foreach (var name in new[] { "old.gif", "recent.gif", "new.gif" })
            {
                File.WriteAllText(Path.Combine(dir, name), name);
            }
            File.SetLastWriteTime(Path.Combine(dir, "old.gif"), DateTime.Now.AddHours(-3));
            File.SetLastWriteTime(Path.Combine(dir, "recent.gif"), DateTime.Now.AddHours(-1));

            // The file written three hours ago is removed, while the one written an hour ago and
            // the new one are kept.
            Util.DeleteOldFileInDir(dir);

            Assert.Equal(new[] { "new.gif", "recent.gif" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void MergeJsonCopiesTheNamedProperties()
        {
            // Only b and c are copied from the second object: b is overwritten, c is added and d
            // is ignored.
            Assert.Equal("{\"a\":1,\"b\":3,\"c\":4}", "{\"a\":1,\"b\":2}".MergeJson("{\"b\":3,\"c\":4,\"d\":5}", "b", "c"));
        }

        [Fact]
        public void MixinAddsOnlyNewProperties()
        {
            var o = new { Name = "Ann", Date = new DateTime(2024, 3, 5, 10, 20, 30) }.Mixin(new { name = "X", Extra = 1 });

            // "name" clashes with "Name" regardless of case, so Ann is kept and only Extra is
            // added. The output uses lower-cased names and dates formatted as yyyy-MM-dd HH:mm:ss.
            Assert.Equal("{\"name\":\"Ann\",\"date\":\"2024-03-05 10:20:30\",\"extra\":1}", JsonConvert.SerializeObject(o));
        }

        [Fact]
        public void ToJsonNodeOfASmallXml()
        {
            // Attributes become "@" properties, and repeated child elements become an array.
            Assert.Equal("{\"r\":{\"@a\":\"1\",\"c\":[\"hi\",\"yo\"]}}", "<r a=\"1\"><c>hi</c><c>yo</c></r>".ToJsonNode());
        }

        [Fact]
        public void MaskOfAPhoneNumber()
        {
            // All but the last four characters become "*": 11 characters give 7 stars and 4
            // digits.
            Assert.Equal("*******5678", "13812345678".Mask());
        }
    }
}
