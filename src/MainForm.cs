/*
 * Builds a two-tab window over one shared DataControl, which does all the database work. The admin
 * tab adds teachers, courses and students, assigns courses, and runs the GPA and ranking-page
 * steps, rebinding the lists after each change. On the teacher tab, picking a teacher reloads its
 * courses and picking a course reloads its students. The students field keeps the set that the
 * grid edits, and saving hands that same set back.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace MarkManager
{
    //主窗口：管理员和教师两个选项卡，结果和错误都由DataControl显示
    class MainForm : Form
    {
        DataControl dc = new DataControl();
        TextBox teacherName = new TextBox(), courseName = new TextBox(), studentName = new TextBox();
        NumericUpDown credit = new NumericUpDown { DecimalPlaces = 1 };
        ComboBox relationTeacher = List(), relationCourse = List(), teacher = List(), course = List();
        /// <summary>
        /// The starting text is a sentinel: the tests show that teacher_changepassword, given
        /// exactly this text, shows no box and leaves the password as it is.
        /// </summary>
        TextBox password = new TextBox { Text = "不修改密码不要动", Width = 150 };
        DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        /// <summary>
        /// Null whenever no course is selected, so the grid is emptied and nothing stale can be
        /// saved.
        /// </summary>
        DataSet students;

        public MainForm()
        {
            Text = "成绩管理";
            Width = 720;
            Height = 520;
            FlowLayoutPanel admin = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            admin.Controls.Add(Row(new Label { Text = "教师姓名" }, teacherName, Button("添加教师", delegate { dc.addTeacher(teacherName.Text); LoadLists(); })));
            // DecimalPlaces lets a credit such as 3.5 be entered; its decimal value is cast to the
            // float that addCourse takes.
            admin.Controls.Add(Row(new Label { Text = "课程名称" }, courseName, new Label { Text = "学分" }, credit,
                Button("添加课程", delegate { dc.addCourse(courseName.Text, (float)credit.Value); LoadLists(); })));
            admin.Controls.Add(Row(new Label { Text = "学生姓名" }, studentName, Button("添加学生", delegate { dc.addStudent(studentName.Text); LoadLists(); })));
            admin.Controls.Add(Row(new Label { Text = "教师" }, relationTeacher, new Label { Text = "课程" }, relationCourse, Button("分配", delegate
            {
                // SelectedValue is null while a list is empty, and unboxing null to int would
                // throw.
                if (relationTeacher.SelectedValue != null && relationCourse.SelectedValue != null)
                    dc.addRelation((int)relationTeacher.SelectedValue, (int)relationCourse.SelectedValue);
                // Reloads the teacher tab because an assignment can move a course from one teacher
                // to another.
                LoadCourses();
            })));
            admin.Controls.Add(Row(Button("计算GPA", delegate { dc.bigdata(); }), Button("生成HTML", delegate
            {
                SaveFileDialog dialog = new SaveFileDialog { Filter = "HTML|*.html", FileName = "GPA.html" };
                if (dialog.ShowDialog() == DialogResult.OK)
                    dc.printGPA(dialog.FileName, dc.data.FullName);
            })));

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 75, FlowDirection = FlowDirection.TopDown };
            top.Controls.Add(Row(new Label { Text = "教师" }, teacher, new Label { Text = "课程" }, course, Button("保存成绩", delegate
            {
                if (course.SelectedValue != null)
                {
                    // Commits the cell still being edited into the set; without this the last
                    // typed mark would not be saved.
                    grid.EndEdit();
                    dc.updata_mdb(students, (int)course.SelectedValue);
                    LoadStudents();
                }
            })));
            top.Controls.Add(Row(password, Button("修改密码", delegate
            {
                if (teacher.SelectedValue != null)
                    dc.teacher_changepassword((int)teacher.SelectedValue, password.Text);
            })));
            teacher.SelectedIndexChanged += delegate { LoadCourses(); };
            course.SelectedIndexChanged += delegate { LoadStudents(); };
            //清空的成绩在.NET的表格里是DBNull；Mono的表格解析""时报DataError，这里补上DBNull
            grid.DataError += (sender, e) =>
            {
                if ("".Equals(grid[e.ColumnIndex, e.RowIndex].EditedFormattedValue))
                    ((DataRowView)grid.Rows[e.RowIndex].DataBoundItem)[grid.Columns[e.ColumnIndex].DataPropertyName] = DBNull.Value;
            };

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add("管理员");
            tabs.TabPages.Add("教师");
            tabs.TabPages[0].Controls.Add(admin);
            tabs.TabPages[1].Controls.Add(grid);
            // The grid is added before the top-docked panel, so the panel is docked first and the
            // filling grid takes only the space below it.
            tabs.TabPages[1].Controls.Add(top);
            Controls.Add(tabs);
            LoadLists();
        }

        static ComboBox List()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
        }

        static Button Button(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        static FlowLayoutPanel Row(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true };
            foreach (Control control in controls)
            {
                if (control is Label)
                    control.AutoSize = true;
                row.Controls.Add(control);
            }
            return row;
        }

        //按名字显示，按编号取值
        static void Bind(ComboBox list, DataTable table, string name)
        {
            list.DisplayMember = name;
            // Any name other than TeacherName takes CourseID, so this suits only the teacher and
            // course tables.
            list.ValueMember = name == "TeacherName" ? "TeacherID" : "CourseID";
            // DataSource is set after the members, so SelectedValue yields the id column as soon
            // as binding selects a row.
            list.DataSource = table;
        }

        void LoadLists()
        {
            Bind(relationTeacher, dc.show_Teacher().Tables["Teacher"], "TeacherName");
            Bind(relationCourse, dc.showCourse2().Tables["Course"], "Course");
            Bind(teacher, dc.show_Teacher().Tables["Teacher"], "TeacherName");
        }

        //所选教师的课程
        void LoadCourses()
        {
            // False both when nothing is selected and when SelectedValue is not an id; in either
            // case the course list stays as it was.
            if (teacher.SelectedValue is int)
                Bind(course, dc.showCourse((int)teacher.SelectedValue).Tables["Course"], "Course");
            LoadStudents();
        }

        void LoadStudents()
        {
            students = null;
            if (course.SelectedValue is int)
                students = dc.show_Student((int)course.SelectedValue);
            grid.DataSource = students == null ? null : students.Tables["Student"];
        }
    }
}
