/*
 * Wraps the database access for a marks manager that stores its data in an Access .mdb file.
 * Teachers list their courses and save marks; administrators add teachers, courses and students,
 * link a course to a teacher, compute each student's credit-weighted GPA and export a ranked HTML
 * table. Query methods build an OleDbDataAdapter from the shared connection string and fill a new
 * DataSet kept in the shared rs field. Command methods open a new connection through
 * getActiveConnetion on each call. Marks go from updata_mdb (Mark and a per-course SingleGPA) to
 * bigdata (Student.GPA) to printGPA (a table sorted by that GPA), and each query and command
 * method shows its errors in a message box instead of throwing them.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace MarkManager
{
    /// <summary>
    /// One instance holds one connection string and one shared rs, so calls on the same instance
    /// must not overlap: each query method replaces rs with a new DataSet.
    /// </summary>
    class DataControl
    {
        /// <summary>
        /// Reassigned by each query method; a DataSet returned by an earlier call is not changed by
        /// a later one.
        /// </summary>
        DataSet rs;             //定义数据集
        string ConnString;              //定义一个字符串变量，用来存放可用连接数据库的字符串
        string SQLString;               //定义一个字符串变量，用来存放接受SQL语句
        /// <summary>
        /// A relative name, so FullName resolves it against the working directory when this
        /// initializer runs, which happens before the constructor body builds ConnString from it.
        /// </summary>
        public FileInfo data = new System.IO.FileInfo("data.mdb");      //设定 默认mdb数据库文件

        /// <summary>
        /// Only builds the string; no connection is opened and the file's existence is not checked
        /// until the first query.
        /// </summary>
        public DataControl()              //构造函数，在创建对象时提前初始化对象
        {
            //使用字符串连接指定的Access数据库文件
            ConnString = "Provider=Microsoft.Jet.OLEDB.4.0;User Id=; Password=; Data Source=" + data.FullName;
        }

        /// <summary>
        /// Each read opens and returns a new connection, which the caller owns and must close. On
        /// any failure the error is shown and null is returned, so a caller's CreateCommand on the
        /// result throws and ends up in that caller's own catch.
        /// </summary>
        public OleDbConnection getActiveConnetion
        {
            get
            {
                OleDbConnection conn = null;
                try
                {
                    conn = new OleDbConnection(ConnString);
                    conn.Open();
                }
                catch (FileNotFoundException e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, "连接数据库异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    conn = null;
                }
                catch (OleDbException e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, "连接数据库异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    conn = null;
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, "连接数据库异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    conn = null;
                }

                return conn;
            }
        }

        //查看课程名称 并且更新组合框
        public DataSet showCourse(int key)
        {
            rs = new System.Data.DataSet();
            try
            {
                // key is an int joined straight into the text; the result is a "Course" table of
                // CourseID and Course for that teacher.
                SQLString = "select CourseID,Course from Course where TeacherID=" + key;
                OleDbDataAdapter adapter = new OleDbDataAdapter(SQLString, ConnString);
                adapter.Fill(rs, "Course");
                return rs;
            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            // Reached only after an error; the set may then lack the "Course" table, so a caller's
            // Tables["Course"] gives null.
            return rs;

        }


        //以下代码是教师的功能

        public DataSet show_Student(int CourseID)
        {
            rs = new System.Data.DataSet();
            try
            {
                // Joins student names with this course's Course_Student marks; the table is named
                // "Student", the name updata_mdb expects in its input.
                SQLString = "SELECT Course_Student.StudentID, Student.StudentName, Course_Student.Mark FROM Student INNER JOIN Course_Student ON Student.StudentID = Course_Student.StudentID where Course_Student.CourseID =" + CourseID;
                OleDbDataAdapter adapter = new OleDbDataAdapter(SQLString, ConnString);
                adapter.Fill(rs, "Student");
                return rs;
            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            return rs;
        }
        //计算课程单项GPA 然后更新数据库 也就是说插入成绩
        public void updata_mdb(DataSet anrs, int CourseID)
        {

            // anrs must hold a "Student" table with an int StudentID and a float Mark in every
            // row, as show_Student returns it after marks are edited. The course's Course_Student
            // rows are reloaded here and changed in place, so the adapter writes back only the
            // rows that changed.
            rs = new System.Data.DataSet();
            try
            {

                // select * keeps every column, key included, so the command builder below can
                // generate the UPDATE.
                SQLString = "select * from Course_Student where CourseID=" + CourseID;
                OleDbDataAdapter adapter = new OleDbDataAdapter(SQLString, ConnString);
                adapter.Fill(rs, "Student");

                for (int i = 0; i < anrs.Tables["Student"].Rows.Count; i++)
                {
                    // Each incoming row is looked up by its StudentID, so the two queries' order
                    // and row count don't matter. A student no longer on the course is left out.
                    DataRow[] found = rs.Tables["Student"].Select("StudentID=" + (int)anrs.Tables["Student"].Rows[i]["StudentID"]);
                    if (found.Length > 0)
                    {
                        found[0]["Mark"] = anrs.Tables["Student"].Rows[i]["Mark"];

                        // (float) is an unboxing cast, so Mark must be stored as Single and not
                        // null; otherwise the cast throws, the catch reports it, Update is never
                        // reached and no mark of this call is saved.
                        if ((float)anrs.Tables["Student"].Rows[i]["Mark"] >= 60.0)
                        {
                            // Marks from 60 up map linearly: 60 gives 1, 85 gives (85 - 60) / 10 +
                            // 1 = 3.5, 100 gives 5; any mark below 60 gives 0.
                            found[0]["SingleGPA"] = ((float)anrs.Tables["Student"].Rows[i]["Mark"] - 60.0) / 10 + 1;
                        }
                        else
                            found[0]["SingleGPA"] = 0;
                    }
                }

                // Attaches to the adapter and derives the UPDATE from its select; it must exist
                // before Update runs.
                OleDbCommandBuilder cmdb = new OleDbCommandBuilder(adapter);       //调用此方法这样可以更新数据库  么么哒
                // Students missing from anrs keep the marks already stored.
                adapter.Update(rs, "Student");             //最后要跟新一下数据库 写入数据库
                MessageBox.Show("更新成功");
            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }

        }

        //修改密码
        public void teacher_changepassword(int TeacherID, string newpassword)
        {
            // A fixed sentinel string in newpassword means leave the password as it is; a null
            // newpassword makes Equals throw, which the catch reports.
            try
            {
                //如果密码不是和默认的一样不为空就修改
                if (!newpassword.Equals("不修改密码不要动"))
                {
                    OleDbCommand cmd = getActiveConnetion.CreateCommand();
                    // Only the password goes in as a positional ? parameter; TeacherID is an int
                    // joined into the text.
                    SQLString = "update Teacher set Teacher.Password=?" + " where TeacherID=" + TeacherID;
                    cmd.CommandText = SQLString;
                    // Stores what MyMD5.MyMD5String returns for the new password, with null turned
                    // into an empty string.
                    cmd.Parameters.AddWithValue("?", MyMD5.MyMD5String(newpassword) ?? "");
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                    MessageBox.Show("修改成功，请紧记新密码", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }



        //以下代码是管理员的功能

        //添加教师
        public void addTeacher(string Teachername)
        {
            try
            {
                // Looks the name up first; an existing name asks for confirmation, and Cancel adds
                // nothing, so a duplicate name is added only when the user chooses it.
                OleDbDataReader dr = null;
                //设置一个activeConnction对象用于连接数据库 
                OleDbCommand cmd = getActiveConnetion.CreateCommand();
                SQLString = "select TeacherID from Teacher where TeacherName=?";
                cmd.CommandText = SQLString;
                cmd.Parameters.AddWithValue("?", Teachername ?? "");
                dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    // The reader has to be closed before ExecuteNonQuery can run on the same
                    // connection.
                    dr.Close();   //如果有数据就注意！！
                    DialogResult DR = System.Windows.Forms.MessageBox.Show(Teachername + "已存在，还是要添加吗?", "Info", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    if (DR == DialogResult.OK)
                    {
                        // The name parameter added for the lookup is still on the command and
                        // fills this insert's single ?.
                        SQLString = "insert into Teacher(TeacherName) values(?)";
                        cmd.CommandText = SQLString;
                        cmd.ExecuteNonQuery();
                        System.Windows.Forms.MessageBox.Show("添加成功!默认密码 admin ", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else                    //没有数据就插入老师
                {
                    dr.Close();
                    SQLString = "insert into Teacher(TeacherName) values(?)";
                    cmd.CommandText = SQLString;
                    cmd.ExecuteNonQuery();
                    System.Windows.Forms.MessageBox.Show("添加成功!默认密码 admin ", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                // Reached on both branches, including Cancel; after an exception the connection is
                // left to the catch path.
                cmd.Connection.Close();         //关闭实例

            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }

        }
        //添加课程
        public void addCourse(string Coursename, float Credit)
        {
            try
            {
                OleDbDataReader dr = null;
                //设置一个activeConnction对象用于连接数据库 
                OleDbCommand cmd = getActiveConnetion.CreateCommand();
                SQLString = "select CourseID from Course where Course=?";
                cmd.CommandText = SQLString;
                cmd.Parameters.AddWithValue("?", Coursename ?? "");
                dr = cmd.ExecuteReader();

                // Same check-then-confirm flow as addTeacher, with the credit stored alongside the
                // name.
                if (dr.HasRows)
                {
                    dr.Close();   //如果有数据就注意！！
                    DialogResult DR = System.Windows.Forms.MessageBox.Show(Coursename + "已存在，还是要添加吗?", "Info", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    if (DR == DialogResult.OK)
                    {
                        SQLString = "insert into Course(Course,Credit) values(?,?)";
                        cmd.CommandText = SQLString;
                        // Cleared because the insert takes two parameters in order, name then
                        // credit; keeping the lookup's parameter would shift them by one.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("?", Coursename ?? "");
                        cmd.Parameters.AddWithValue("?", Credit);
                        cmd.ExecuteNonQuery();
                        System.Windows.Forms.MessageBox.Show("添加课程成功!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else                    //没有数据就插入课程
                {
                    dr.Close();
                    SQLString = "insert into Course(Course,Credit) values(?,?)";
                    cmd.CommandText = SQLString;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", Coursename ?? "");
                    cmd.Parameters.AddWithValue("?", Credit);
                    cmd.ExecuteNonQuery();
                    System.Windows.Forms.MessageBox.Show("添加课程成功!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                cmd.Connection.Close();         //关闭实例

            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }

        }


        //添加学生
        public void addStudent(string Studentname)
        {
            try
            {
                OleDbDataReader dr = null;
                //设置一个activeConnction对象用于连接数据库 
                OleDbCommand cmd = getActiveConnetion.CreateCommand();
                SQLString = "select StudentID from Student where StudentName=?";
                cmd.CommandText = SQLString;
                cmd.Parameters.AddWithValue("?", Studentname ?? "");
                dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    dr.Close();   //如果有数据就注意！！
                    DialogResult DR = System.Windows.Forms.MessageBox.Show(Studentname + "已存在，还是要添加吗?", "Info", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    if (DR == DialogResult.OK)
                    {
                        // As in addTeacher, the lookup's name parameter is reused by this insert.
                        SQLString = "insert into Student(StudentName) values(?)";
                        cmd.CommandText = SQLString;
                        cmd.ExecuteNonQuery();
                        System.Windows.Forms.MessageBox.Show("添加学生成功!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else                    //没有数据就学生..
                {
                    dr.Close();
                    SQLString = "insert into Student(StudentName) values(?)";
                    cmd.CommandText = SQLString;
                    cmd.ExecuteNonQuery();
                    System.Windows.Forms.MessageBox.Show("添加学生成功!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                cmd.Connection.Close();         //关闭实例

            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }

        }

        //显示老师
        public DataSet show_Teacher()
        {
            rs = new System.Data.DataSet();
            try
            {
                // Lists every teacher's ID and name in a "Teacher" table; on failure the returned
                // set lacks that table.
                SQLString = "SELECT TeacherID,TeacherName from Teacher";
                OleDbDataAdapter adapter = new OleDbDataAdapter(SQLString, ConnString);
                adapter.Fill(rs, "Teacher");
                return rs;
            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            return rs;
        }

        //显示课程名字 和课程编号 
        public DataSet showCourse2()
        {
            rs = new System.Data.DataSet();
            try
            {
                // Unlike showCourse, no teacher filter: every course is listed.
                SQLString = "SELECT CourseID,Course from Course";
                OleDbDataAdapter adapter = new OleDbDataAdapter(SQLString, ConnString);
                adapter.Fill(rs, "Course");
                return rs;
            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            return rs;

        }

        //添加老师和课程之间的关系
        public void addRelation(int TeacherID, int CourseID)
        {
            try
            {
                //设置一个activeConnction对象用于连接数据库 
                OleDbCommand cmd = getActiveConnetion.CreateCommand();
                SQLString = "select TeacherID from Course where CourseID=" + CourseID;
                cmd.CommandText = SQLString;

                // Course holds one TeacherID per course, so this replaces any teacher set before;
                // the success message is shown even when no row has that CourseID.
                SQLString = "update Course set TeacherID=" + TeacherID + " where CourseID=" + CourseID;
                cmd.CommandText = SQLString;
                cmd.ExecuteNonQuery();
                System.Windows.Forms.MessageBox.Show("修改成功!!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                cmd.Connection.Close();         //关闭实例

            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }

        }
       
  ///算总链距总学分 ，所有的这样计算才能整除不然无法 平均总成绩 / 总学分
        //专门用来计算GPA
        public void bigdata()
        {

            // Sets each student's GPA to the credit-weighted mean of their SingleGPA values, so
            // updata_mdb must have stored those first.
            rs = new System.Data.DataSet();
            try
            {
                //获取总链距 总学分的总的数据集
                DataSet dsAllCredit = new DataSet();
                SQLString = "select StudentID,GPA from Student";
                OleDbDataAdapter dsAllAdapter = new OleDbDataAdapter(SQLString, ConnString);
                // StudentID stays in this select so the builder below can find each row when GPA
                // is written back.
                dsAllAdapter.Fill(dsAllCredit, "Student");

                for (int i = 0; i < dsAllCredit.Tables["Student"].Rows.Count; i++)
                {

                    // Fill appends to an existing table, so the previous student's rows must go;
                    // the table exists only after the first Fill, so nothing is cleared at i = 0.
                    if (i > 0)
                        rs.Tables["GPA"].Clear();       //如果i大于零说明已经读出一次并且在循环中所以要清空旧的

                    // One query per student, joining enrolments with Course to get each course's
                    // Credit.
                    SQLString = "select Course_Student.CourseID, Course.Credit, Course_Student.SingleGPA from Course INNER JOIN (Student INNER JOIN Course_Student ON Student.StudentID = Course_Student.StudentID) ON Course.CourseID = Course_Student.CourseID where Student.StudentID=" + (int)dsAllCredit.Tables["Student"].Rows[i]["StudentID"];
                    OleDbDataAdapter adapter = new OleDbDataAdapter(SQLString, ConnString);
                    adapter.Fill(rs, "GPA");          //新的数据集

                    float sumLj = 0, sumXf = 0;
                    //表达式说明：链接距=学分乘以绩点 然后获取总的链距 再除以总学分得到平均值

                    for (int j = 0; j < rs.Tables["GPA"].Rows.Count; j++)
                    {
                  
                        // Credit and SingleGPA are unboxed as float, so a null or non-Single value
                        // throws and ends the whole run before the update, leaving every stored
                        // GPA unchanged.
                        sumXf = sumXf + (float)rs.Tables["GPA"].Rows[j]["Credit"];
                        sumLj = sumLj + (float)rs.Tables["GPA"].Rows[j]["Credit"] * (float)rs.Tables["GPA"].Rows[j]["SingleGPA"];
                    }
                    float result;   //开始开始计算
                    // A student with no courses, or only zero-credit ones, gets 0 instead of a
                    // division by zero. Example: credits 3 at 3.5 and 2 at 1.0 give (10.5 + 2) / 5
                    // = 2.5.
                    if (sumXf > 0)
                    {
                        result = sumLj / sumXf;                  //然后将平均值添加给dscredit结果集
                    }
                    else 
                        result=0;
                    dsAllCredit.Tables["Student"].Rows[i]["GPA"] = result;
                }
                OleDbCommandBuilder cmdb = new OleDbCommandBuilder(dsAllAdapter);       //调用此方法这样可以更新数据库  么么哒
                // All GPA values are written in one batch after the loop.
                dsAllAdapter.Update(dsAllCredit, "Student");             //最后要跟新一下数据库 写入数据库
                System.Windows.Forms.MessageBox.Show("计算完毕...可以生成HTML文件了", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (OleDbException e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }



        }

//生成网页
        public void printGPA(string htmlPath, string mdbPath)
        {
            try
            {
                //获取表
                DataSet ds = show_Student2();
                // Creates the file at htmlPath or overwrites it.
                StreamWriter sw = new StreamWriter(htmlPath);
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>成绩单</title>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body><div align=center>");
                sw.WriteLine("<table width='800px'><tr><td>学号</td><td>姓名</td><td>平均绩点</td></tr>");
                // If show_Student2 failed, Tables["Student"] is null, the loop throws and the
                // catch below reports it.
                for (int i = 0; i < ds.Tables["Student"].Rows.Count; i++)
                {
                    sw.WriteLine("<tr><td>");
                    sw.WriteLine(ds.Tables["Student"].Rows[i]["StudentID"].ToString() + "&nbsp;&nbsp;");
                    sw.WriteLine("</td>");
                    sw.WriteLine("<td>");
                    sw.WriteLine(ds.Tables["Student"].Rows[i]["StudentName"].ToString() + "&nbsp;&nbsp;");
                    sw.WriteLine("</td>");
                    sw.WriteLine("<td>");
                    sw.WriteLine(ds.Tables["Student"].Rows[i]["GPA"].ToString() + "&nbsp;&nbsp;");
                    sw.WriteLine("</td></tr>");
                }
                sw.WriteLine("</table></div><br /></body></html>");
                sw.Close();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }
        //显示所有的排名
        private DataSet show_Student2()
        {
            // Returns all Student columns, GPA included, which printGPA reads by name.
            rs = new System.Data.DataSet();
            try
            {
                SQLString = "select * from Student order by GPA desc";          //并且之前一定要计算GPA
                OleDbDataAdapter adapter = new OleDbDataAdapter(SQLString, ConnString);
                adapter.Fill(rs, "Student");
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            return rs;
        }

        ///////以上是排名

    }
}
