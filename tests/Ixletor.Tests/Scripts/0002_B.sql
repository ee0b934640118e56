create table B (Id int)
