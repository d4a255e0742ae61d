-- data.mdb for the SQLite stand-in of Jet (stubs/OleDb.cs). Ids are INT, read as Int32, and numbered
-- from the rowid on insert like Access's AutoNumber; numbers are REAL, read as Single.
CREATE TABLE Teacher(TeacherID INT PRIMARY KEY, TeacherName TEXT, Password TEXT DEFAULT '21232f297a57a5a743894a0e4a801fc3');
CREATE TABLE Course(CourseID INT PRIMARY KEY, Course TEXT, Credit REAL DEFAULT 0, TeacherID INT);
CREATE TABLE Student(StudentID INT PRIMARY KEY, StudentName TEXT, GPA REAL DEFAULT 0);
CREATE TABLE Course_Student(CourseID INT, StudentID INT, Mark REAL DEFAULT 0, SingleGPA REAL DEFAULT 0, PRIMARY KEY(CourseID, StudentID));
CREATE TRIGGER TeacherID AFTER INSERT ON Teacher WHEN NEW.TeacherID IS NULL BEGIN UPDATE Teacher SET TeacherID = NEW.rowid WHERE rowid = NEW.rowid; END;
CREATE TRIGGER CourseID AFTER INSERT ON Course WHEN NEW.CourseID IS NULL BEGIN UPDATE Course SET CourseID = NEW.rowid WHERE rowid = NEW.rowid; END;
CREATE TRIGGER StudentID AFTER INSERT ON Student WHEN NEW.StudentID IS NULL BEGIN UPDATE Student SET StudentID = NEW.rowid WHERE rowid = NEW.rowid; END;
