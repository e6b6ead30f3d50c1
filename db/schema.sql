-- MariaDB stands in for SQL Server: the tables, function and procedure that the program names, and sample rows.
DROP DATABASE IF EXISTS Enterprise;
CREATE DATABASE Enterprise CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS enterprise@localhost IDENTIFIED BY 'enterprise';
GRANT ALL ON Enterprise.* TO enterprise@localhost;
USE Enterprise;

CREATE TABLE Product (ProductID varchar(20) PRIMARY KEY, Name varchar(50), Unit varchar(10), Spec varchar(50), Grade varchar(20),
    Origion varchar(50), GenericName varchar(50), MediType varchar(20), Production varchar(50), Approve varchar(50),
    StoreCondition varchar(50), PackageRef decimal(18,4), Expiration int, IsAudit tinyint(1) NOT NULL DEFAULT 0, IsFirst tinyint(1) NOT NULL DEFAULT 0);
CREATE TABLE ProductUnit (ProductID varchar(20), UnitName varchar(10), UnitRef decimal(18,4), PRIMARY KEY (ProductID, UnitName));
CREATE TABLE Supplier (SupplierID varchar(20) PRIMARY KEY, IsAudit tinyint(1) NOT NULL DEFAULT 0, IsFirst tinyint(1) NOT NULL DEFAULT 0, AuditDate date);
CREATE TABLE GSP首营企业审批表 (SheetID varchar(36) PRIMARY KEY, SupplierID varchar(20), IsAudit tinyint(1) NOT NULL DEFAULT 0, AuditOperator varchar(20));
CREATE TABLE GSP首营品种审批表 (SheetID varchar(36) PRIMARY KEY, ProductID varchar(20), IsAudit tinyint(1) NOT NULL DEFAULT 0, AuditOperator varchar(20));
CREATE TABLE OutSheet (SheetID varchar(36) PRIMARY KEY, StorehouseID varchar(20), IsAcc tinyint(1) NOT NULL DEFAULT 0, IsRed tinyint(1) NOT NULL DEFAULT 0);
CREATE TABLE OutSheetDetail (ID varchar(36) PRIMARY KEY, SheetID varchar(36), ProductID varchar(20), BatNo varchar(30), Quantity decimal(18,4),
    ExpiryDate varchar(20), ProductionDate date);
CREATE TABLE ProductBatNoBalance (ProductID varchar(20), BatNo varchar(30), ExpiryDate date, ProductionDate date,
    IsStop tinyint(1) NOT NULL DEFAULT 0, PRIMARY KEY (ProductID, BatNo));
CREATE TABLE StorehouseBatNoBalance (StorehouseID varchar(20), ProductID varchar(20), BatNo varchar(30), ExpiryDate date, ProductionDate date,
    IsStop tinyint(1) NOT NULL DEFAULT 0, PRIMARY KEY (StorehouseID, ProductID, BatNo));
CREATE TABLE BatNoSheet (SheetID varchar(36) PRIMARY KEY, IsAcc tinyint(1) NOT NULL DEFAULT 0);
CREATE TABLE BatNoSheetDetail (ID varchar(36) PRIMARY KEY, SheetID varchar(36), ProductID varchar(20), Name varchar(50), BatNo varchar(30),
    NewBatNo varchar(30), NewExpiryDateStr varchar(20), NewExpiryDate date, NewProductionDate date, IsStop tinyint(1) NOT NULL DEFAULT 0);
CREATE TABLE SplSheet (SheetID varchar(36) PRIMARY KEY, StorehouseID varchar(20), ProductID varchar(20), BatNo varchar(30), Name varchar(50),
    Unit varchar(10), UnitName varchar(10), UnitRef decimal(18,4), UnitQuantity decimal(18,4), Quantity decimal(18,4), Spec varchar(50),
    Grade varchar(20), Origion varchar(50), GenericName varchar(50), MediType varchar(20), Production varchar(50), Approve varchar(50),
    StoreCondition varchar(50), PackageRef decimal(18,4), Expiration int);

-- the first batch number of the product in StorehouseBatNoBalance that begins with BatNo
CREATE FUNCTION GetBatNo(ProductID varchar(20), BatNo varchar(30)) RETURNS varchar(30)
    RETURN (SELECT b.BatNo FROM StorehouseBatNoBalance b WHERE b.ProductID = ProductID AND b.BatNo LIKE CONCAT(BatNo, '%') ORDER BY b.BatNo LIMIT 1);

DELIMITER //
CREATE PROCEDURE BatNoChange(SheetID varchar(36))
BEGIN
    IF EXISTS (SELECT 1 FROM BatNoSheet b WHERE b.SheetID = SheetID AND b.IsAcc = 1) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '该单已经入账';
    END IF;
END //
DELIMITER ;

INSERT INTO Product VALUES ('1001', '阿莫西林胶囊', '盒', '0.25g*24粒', '合格', '广州', '阿莫西林', '胶囊剂', '白云山制药', '国药准字H44021351', '阴凉', 50, 24, 1, 0),
    ('1002', '板蓝根颗粒', '袋', '10g*20袋', '合格', '北京', '板蓝根', '颗粒剂', '同仁堂', '国药准字Z11020357', '干燥', 100, 36, 0, 1),
    ('1003', '维生素C片', '瓶', '0.1g*100片', '合格', '上海', '维生素C', '片剂', '信谊药厂', '国药准字H31021001', '常温', 200, 24, 1, 0);
INSERT INTO ProductUnit VALUES ('1001', '盒', 1), ('1001', '件', 50), ('1002', '袋', 1), ('1002', '箱', 100);
INSERT INTO Supplier VALUES ('2001', 0, 1, NULL), ('2002', 0, 1, NULL), ('2003', 1, 0, '2026-01-05');
INSERT INTO GSP首营企业审批表 VALUES ('S1', '2001', 0, NULL), ('S2', '2002', 0, NULL), ('S3', '2003', 1, '张三');
INSERT INTO GSP首营品种审批表 VALUES ('P1', '1002', 0, NULL), ('P2', '1003', 1, '张三');
INSERT INTO OutSheet VALUES ('O1', 'K1', 0, 0), ('O2', 'K1', 0, 1), ('O3', 'K1', 1, 0), ('O4', 'K2', 0, 0);
INSERT INTO OutSheetDetail VALUES ('D1', 'O1', '1001', '2401', 10, '2027-06', '2024-01-05'), ('D2', 'O2', '1001', '2401', 3, '2027-06', '2024-01-05'),
    ('D3', 'O3', '1001', '2401', 100, '2027-06', '2024-01-05'), ('D4', 'O4', '1001', '2401', 20, '2027-06', '2024-01-05'),
    ('D5', 'O1', '1003', '2301', 5, '2025-12', '2023-01-01');
INSERT INTO ProductBatNoBalance VALUES ('1001', '2401', '2027-06-30', '2024-01-05', 0), ('1001', '2402', '2027-09-30', '2024-03-01', 0),
    ('1003', '2301', '2025-12-31', '2023-01-01', 0), ('1003', '2302', '2026-03-31', '2023-04-01', 0);
INSERT INTO StorehouseBatNoBalance VALUES ('K1', '1001', '2401', '2027-06-30', '2024-01-05', 0), ('K1', '1001', '2402', '2027-09-30', '2024-03-01', 0),
    ('K2', '1001', '2403', '2027-12-31', '2024-06-01', 0), ('K1', '1003', '2301', '2025-12-31', '2023-01-01', 0),
    ('K1', '1003', '2302', '2026-03-31', '2023-04-01', 0);
INSERT INTO BatNoSheet VALUES ('B1', 0), ('B2', 1);
INSERT INTO BatNoSheetDetail VALUES ('L1', 'B2', '1003', '维生素C片', '2302', '2392', '2026-09', '2026-09-30', '2023-04-01', 0),
    ('L2', 'B1', '1003', '维生素C片', '2302', '2312', '2026-06', '2026-06-30', '2023-04-01', 0);
INSERT INTO SplSheet (SheetID, StorehouseID, ProductID, Name, Unit, UnitName, UnitRef, UnitQuantity, Quantity)
    VALUES ('SP1', 'K1', '1001', '阿莫西林胶囊', '盒', '盒', 1, 2, 2);
