/*
 * Tests DataControl against a real SQLite file, checking both what it stores and which message
 * boxes it shows. A timer records and answers every open form. Boxes sets the answer, runs a job
 * and returns what was recorded during it. Sql opens its own connection to seed or read rows, and
 * Dispose stops the timer and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
        /// <summary>
        /// A WinForms timer ticks only while messages are pumped; a modal message box pumps them on
        /// the test thread, so ticks arrive while the box waits.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 50 };
        readonly List<string> shown = new List<string>();
        /// <summary>
        /// Add returns false for a form seen before, so Where(answered.Add) handles each open form
        /// once, even if it stays open over several ticks.
        /// </summary>
        readonly HashSet<Form> answered = new HashSet<Form>();
        DialogResult reply;
        DataControl dc;

        public DataControlTests()
        {
            Directory.CreateDirectory(folder);
            // Set before the schema is loaded, since Sql and, as the missing-file test shows,
            // DataControl both open data.mdb relative to it.
            Environment.CurrentDirectory = folder;
            Sql(File.ReadAllText(schema));
            dc = new DataControl();
            //消息框在测试自己的线程上等待点击：这个计时器记下并回答每一个
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(answered.Add).ToList())
                {
                    // The record is the caption, a bar, then the text held in the form's
                    // non-public msgbox_text field.
                    shown.Add(box.Text + "|" + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    // Setting DialogResult closes the modal box with that answer, which the
                    // waiting call then returns.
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
                // All statements in the text run, but rows come back only from a select, so
                // seeding returns an empty list.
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

        //学生1学数学(3学分)和语文(2学分)，学生2、3学数学，学生4没有课程
        static void Enrol()
        {
            // In a fresh database these get ids 1 to 4 and courses 1 and 2, which the
            // Course_Student rows use.
            Sql("insert into Student(StudentName) values('李雷'),('韩梅梅'),('王五'),('赵六');"
                + "insert into Course(Course, Credit) values('数学', 3),('语文', 2);"
                + "insert into Course_Student(CourseID, StudentID) values(1, 1),(1, 2),(1, 3),(2, 1)");
        }

        [Fact]
        public void AddTeacherStoresTheMd5OfAdmin()
        {
            Assert.Equal(new[] { "Info|添加成功!默认密码 admin " }, Boxes(() => dc.addTeacher("张老师")));
            // The stored value is the MD5 of admin, the default password named in the box.
            Assert.Equal(new object[] { 1, "张老师", "21116c86a1014b6bfdd29734201ca434" }, Sql("select TeacherID, TeacherName, Password from Teacher").Single());
        }

        [Fact]
        public void AddCourseStoresItsCredit()
        {
            Assert.Equal(new[] { "Info|添加课程成功!" }, Boxes(() => dc.addCourse("数学", 3.5f)));
            Assert.Equal(new object[] { 1, "数学", 3.5f }, Sql("select CourseID, Course, Credit from Course").Single());
        }

        [Fact]
        public void AddStudentAddsARow()
        {
            Assert.Equal(new[] { "Info|添加学生成功!" }, Boxes(() => dc.addStudent("李雷")));
            Assert.Equal(new object[] { 1, "李雷", 0f }, Sql("select StudentID, StudentName, GPA from Student").Single());
        }

        [Fact]
        public void AnExistingNameAddsASecondRowOnlyWhenAnsweredOk()
        {
            Boxes(() => dc.addTeacher("张老师"));
            Assert.Equal(new[] { "Info|张老师已存在，还是要添加吗?" }, Boxes(() => dc.addTeacher("张老师"), DialogResult.Cancel));
            Assert.Single(Sql("select * from Teacher"));
            // Answered OK, the question is followed by the success box, and a second row with the
            // same name is added.
            Assert.Equal(2, Boxes(() => dc.addTeacher("张老师")).Count);
            Assert.Equal(new object[] { "张老师", "张老师" }, Sql("select TeacherName from Teacher").Select(r => r[0]));
            Boxes(() => dc.addCourse("数学", 3));
            Boxes(() => dc.addCourse("数学", 2));
            Assert.Equal(new object[] { 3f, 2f }, Sql("select Credit from Course where Course='数学'").Select(r => r[0]));
        }

        [Fact]
        public void TheLastTeacherGivenACourseSeesIt()
        {
            Sql("insert into Teacher(TeacherName) values('甲'),('乙'); insert into Course(Course, Credit) values('数学', 3)");
            DataRowCollection teachers = dc.show_Teacher().Tables["Teacher"].Rows;
            int course = (int)dc.showCourse2().Tables["Course"].Rows[0]["CourseID"];
            Assert.Equal(new[] { "Info|修改成功!!" }, Boxes(() => dc.addRelation((int)teachers[0]["TeacherID"], course)));
            Boxes(() => dc.addRelation((int)teachers[1]["TeacherID"], course));
            // The second assignment moves the course: teacher 1 sees none, and teacher 2 sees it
            // as id and name.
            Assert.Empty(dc.showCourse(1).Tables["Course"].Rows);
            Assert.Equal(new object[] { 1, "数学" }, dc.showCourse(2).Tables["Course"].Rows[0].ItemArray);
        }

        [Fact]
        public void ShowStudentListsTheCoursesStudentsWithTheirMarks()
        {
            Enrol();
            Sql("update Course_Student set Mark=75 where StudentID=2 and CourseID=1");
            Assert.Equal(new[] { new object[] { 1, "李雷", 0f }, new object[] { 2, "韩梅梅", 75f }, new object[] { 3, "王五", 0f } },
                dc.show_Student(1).Tables["Student"].Rows.Cast<DataRow>().Select(r => r.ItemArray));
        }

        [Fact]
        public void EnteredMarksAreSavedWithTheirGradePoints()
        {
            Enrol();
            DataSet marks = dc.show_Student(1);
            marks.Tables["Student"].Rows[0]["Mark"] = 85f;
            marks.Tables["Student"].Rows[1]["Mark"] = 60f;
            marks.Tables["Student"].Rows[2]["Mark"] = 59.5f;
            Assert.Equal(new[] { "|更新成功" }, Boxes(() => dc.updata_mdb(marks, 1)));
            // From the expected rows: marks 85, 60 and 59.5 store 3.5, 1 and 0 points, and the
            // course 2 row stays at 0.
            Assert.Equal(new[] { new object[] { 85f, 3.5f }, new object[] { 60f, 1f }, new object[] { 59.5f, 0f }, new object[] { 0f, 0f } },
                Sql("select Mark, SingleGPA from Course_Student order by CourseID, StudentID"));
            //显示之后学生1退出、学生4加入：其余学生的成绩仍按学号保存
            marks = dc.show_Student(1);
            marks.Tables["Student"].Rows[1]["Mark"] = 70f;
            marks.Tables["Student"].Rows[2]["Mark"] = 90f;
            // Row indexes 1 and 2 were students 2 and 3 when loaded; the save still reaches them
            // by id, and the newly enrolled student 4 keeps 0.
            Sql("delete from Course_Student where CourseID=1 and StudentID=1; insert into Course_Student(CourseID, StudentID) values(1, 4)");
            Assert.Equal(new[] { "|更新成功" }, Boxes(() => dc.updata_mdb(marks, 1)));
            Assert.Equal(new object[] { 70f, 90f, 0f }, Sql("select Mark from Course_Student where CourseID=1 order by StudentID").Select(r => r[0]));
        }

        [Fact]
        public void AnEmptyMarkShowsTheErrorAndSavesNoMarkOfThatSave()
        {
            Enrol();
            DataSet marks = dc.show_Student(1);
            marks.Tables["Student"].Rows[0]["Mark"] = 85f;
            marks.Tables["Student"].Rows[1]["Mark"] = DBNull.Value;
            Assert.NotEqual("|更新成功", Boxes(() => dc.updata_mdb(marks, 1)).Single());
            // Even the valid 85 of row 0 is not kept: a save with an empty mark stores nothing.
            Assert.All(Sql("select Mark, SingleGPA from Course_Student"), row => Assert.Equal(new object[] { 0f, 0f }, row));
        }

        [Fact]
        public void ChangePasswordStoresTheMd5AndTheBoxsOwnTextChangesNothing()
        {
            Sql("insert into Teacher(TeacherName) values('甲'),('乙')");
            // The form's sentinel text shows no box and leaves teacher 1 with the MD5 of admin,
            // which a name-only row holds.
            Assert.Empty(Boxes(() => dc.teacher_changepassword(1, "不修改密码不要动")));
            Assert.Equal(new[] { "Info|修改成功，请紧记新密码" }, Boxes(() => dc.teacher_changepassword(2, "secret")));
            Assert.Equal(new object[] { "21116c86a1014b6bfdd29734201ca434", "5ebe2294ecd0e0f08eab7690d2a6ee69" },
                Sql("select Password from Teacher order by TeacherID").Select(r => r[0]));
        }

        [Fact]
        public void GpaIsTheCreditWeightedMeanAndZeroWithoutCourses()
        {
            Enrol();
            // GPA is set to 9 first to show that it is recomputed. Student 1: (3×3.5 + 2×1)/(3+2)
            // = 12.5/5 = 2.5. Students 2 and 3 have only the 3.5 course. Student 4 has no course
            // and gets 0.
            Sql("update Course_Student set SingleGPA=3.5 where CourseID=1; update Course_Student set SingleGPA=1 where CourseID=2; update Student set GPA=9");
            Assert.Equal(new[] { "Info|计算完毕...可以生成HTML文件了" }, Boxes(dc.bigdata));
            Assert.Equal(new object[] { 2.5f, 3.5f, 3.5f, 0f }, Sql("select GPA from Student order by StudentID").Select(r => r[0]));
        }

        [Fact]
        public void TheRankingPageListsTheHighestGpaFirst()
        {
            Sql("insert into Student(StudentName, GPA) values('李雷', 2.5),('韩梅梅', 3.5)");
            Assert.Empty(Boxes(() => dc.printGPA("GPA.html", dc.data.FullName)));
            string page = File.ReadAllText("GPA.html");
            Assert.Contains("<td>学号</td><td>姓名</td><td>平均绩点</td>", page);
            // Student 2's row holds id, name and GPA 3.5, each padded with non-breaking spaces.
            Assert.Matches("2&nbsp;&nbsp;\\s*</td>\\s*<td>\\s*韩梅梅&nbsp;&nbsp;\\s*</td>\\s*<td>\\s*3.5&nbsp;", page);
            Assert.True(page.IndexOf("韩梅梅") < page.IndexOf("李雷"));
        }

        [Fact]
        public void WithoutDataMdbCommandsShowTheConnectionErrorAndQueriesReturnNoTable()
        {
            // With the file gone, opening fails instead of creating an empty database, and the
            // first box carries the connection-error caption.
            File.Delete("data.mdb");
            Assert.StartsWith("连接数据库异常|", Boxes(() => dc.addStudent("李雷"))[0]);
            DataSet teachers = null;
            Assert.Single(Boxes(() => teachers = dc.show_Teacher()));
            // The query still returns a set after its one error box, but the set has no Teacher
            // table.
            Assert.Null(teachers.Tables["Teacher"]);
        }
    }
}
