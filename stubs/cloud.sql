-- Stand-in for the agency's cloud service, a server that can't be had here: the database cloud
-- holds the tables the program's cloud facades read and write.
CREATE DATABASE IF NOT EXISTS cloud CHARACTER SET utf8mb4;
USE cloud;
