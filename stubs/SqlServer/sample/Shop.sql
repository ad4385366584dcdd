CREATE TABLE Customers (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name NVARCHAR(50), City NVARCHAR(50), Joined DATETIME, Active BIT, Credit FLOAT);
INSERT INTO Customers (Name, City, Joined, Active, Credit) VALUES ('O''Brien', 'Dublin', '2004-11-30 08:15:00', 1, 1250.5);
INSERT INTO Customers (Name, City, Joined, Active, Credit) VALUES ('张三', '北京', '2005-01-02 17:45:30', 0, 99.75);
INSERT INTO Customers (Name, City, Joined, Active, Credit) VALUES ('Smith', NULL, NULL, 1, NULL);
CREATE TABLE Orders (OrderNo INT, CustomerId INT, Amount DECIMAL(10,2), Note NVARCHAR(100));
INSERT INTO Orders VALUES (1001, 1, 20.5, 'first order');
INSERT INTO Orders VALUES (1002, 2, 7, '送货上门');
CREATE TABLE Returns (OrderNo INT, Reason NVARCHAR(100));
