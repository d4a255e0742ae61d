using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

namespace MarkManager.Tests
{
    //每个测试在新的工作目录里用src/data.sql建一个data.mdb，再通过DataControl做一件工作
    public class DataControlTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "MarkManager.Tests." + Guid.NewGuid());
        readonly string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.sql");
        readonly Timer timer = new Timer { Interval = 50 };
        readonly List<string> shown = new List<string>();
        readonly HashSet<Form> answered = new HashSet<Form>();
        DialogResult reply;
        DataControl dc;

        public DataControlTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            Sql(File.ReadAllText(schema));
            dc = new DataControl();
            //消息框在测试自己的线程上等待点击：这个计时器记下并回答每一个
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(answered.Add).ToList())
                {
                    shown.Add(box.Text + "|" + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.DialogResult = reply;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(folder, true);
        }

        //运行job，用reply回答它的消息框，返回每个框的"标题|内容"
        List<string> Boxes(Action job, DialogResult reply = DialogResult.OK)
        {
            shown.Clear();
            this.reply = reply;
            job();
            return shown.ToList();
        }

        static List<object[]> Sql(string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection conn = new SqliteConnection("Data Source=data.mdb"))
            {
                conn.Open();
                using (SqliteDataReader reader = new SqliteCommand(sql, conn).ExecuteReader())
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        [Fact]
        public void AddTeacherStoresTheMd5OfAdmin()
        {
            Assert.Equal(new[] { "Info|添加成功!默认密码 admin " }, Boxes(() => dc.addTeacher("张老师")));
            Assert.Equal(new object[] { 1, "张老师", "21232f297a57a5a743894a0e4a801fc3" }, Sql("select TeacherID, TeacherName, Password from Teacher").Single());
        }
    }
}
