-- The patient table that the search window reads (windent.ini names it: OthKidComTableName).
CREATE TABLE IF NOT EXISTS KIDCOM (
    HSCNUM    numeric(8) PRIMARY KEY,
    OLDHSCNUM numeric(8),
    PDFNUM    numeric(8),
    LNAME     varchar(30),
    FNAME     varchar(30),
    SEX       varchar(1),
    BIRTHDTE  date,
    STREET    varchar(40),
    CITY      varchar(30),
    GRNDOB    date,
    IDOB      date,
    LASTUPDT  date
);
