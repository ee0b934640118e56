create table A (Id int)
