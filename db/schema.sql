-- PRIPO_v02 schema for PostgreSQL (names as in the NHibernate mappings) and its seed data
CREATE TABLE Role (
    Id serial PRIMARY KEY,
    Identificator text NOT NULL,
    RoleDescription text
);

CREATE TABLE "User" (
    Id serial PRIMARY KEY,
    Login text NOT NULL UNIQUE,
    Password text NOT NULL,
    Name text,
    Surname text,
    Gender text,
    Email text,
    RegistrationDate timestamp NOT NULL,
    State int NOT NULL,
    RoleId int REFERENCES Role (Id)
);

CREATE TABLE Article (
    Id serial PRIMARY KEY,
    Title text,
    Text text,
    AddedDate timestamp NOT NULL,
    UserId int REFERENCES "User" (Id)
);

CREATE TABLE Chapter (
    Id serial PRIMARY KEY,
    Name text,
    Keywords text,
    Description text,
    ChapterContent text,
    Presentation text,
    NumberOfQuestions int NOT NULL
);

CREATE TABLE Question (
    Id serial PRIMARY KEY,
    Task text,
    Type text,
    A text,
    B text,
    C text,
    D text,
    ChapterId int REFERENCES Chapter (Id)
);

CREATE TABLE Test (
    Id serial PRIMARY KEY,
    Grade real NOT NULL,
    ExecutionDate timestamp NOT NULL,
    UserId int REFERENCES "User" (Id),
    ChapterId int REFERENCES Chapter (Id)
);

CREATE TABLE QuestionsOfTest (
    Id serial PRIMARY KEY,
    Number int NOT NULL,
    State boolean NOT NULL,
    TestId int REFERENCES Test (Id),
    QuestionId int REFERENCES Question (Id)
);

CREATE TABLE Answer (
    Id serial PRIMARY KEY,
    Text text,
    Type int NOT NULL,
    QuestionId int REFERENCES Question (Id),
    QuestionsOfTestId int REFERENCES QuestionsOfTest (Id)
);

INSERT INTO Role (Identificator, RoleDescription) VALUES
    ('admin', 'Administrátor'),
    ('teacher', 'Učitel'),
    ('student', 'Student');

-- the admin account: login admin, password admin (stored as a PasswordHash string)
INSERT INTO "User" (Login, Password, Name, Surname, Gender, Email, RegistrationDate, State, RoleId)
VALUES ('admin', '1000:J1R/I5vAxAWzax/Fmo5qtwtqGG/7ZTgF:7BrYquT+FXNujaZnle/iuGEHdIk11BY4',
        'Admin', 'Administrátor', 'Muž', 'admin@example.com', now(), 1, 1);
